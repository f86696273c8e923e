/* placeholder, owned by helper B */
using UnityEngine.UI;
public class UIItemTip : ManualBehaviour { public Text nameText; }
