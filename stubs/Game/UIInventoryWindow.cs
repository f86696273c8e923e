/* placeholder, owned by helper F */
using UnityEngine;
public class UIInventoryWindow : ManualBehaviour { public RectTransform windowTrans; }
