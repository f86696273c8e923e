/* placeholder, owned by helper B */
using UnityEngine.UI;
public class UITechNode : ManualBehaviour { public Text titleText2; }
