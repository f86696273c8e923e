/* placeholder, owned by helper F */
using UnityEngine;
public class UIMinerWindow : ManualBehaviour { public RectTransform windowTrans; }
