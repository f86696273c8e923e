/* placeholder, owned by helper F */
using UnityEngine;
public class UIAssemblerWindow : ManualBehaviour { public RectTransform windowTrans; }
