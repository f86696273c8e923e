/* placeholder, owned by helper F */
using UnityEngine;
public class UIBuildMenu : ManualBehaviour { public GameObject childGroup; public UIButton[] childButtons; }
