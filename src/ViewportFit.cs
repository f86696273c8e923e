/* placeholder, owned by helper F */
using UnityEngine;
namespace LorraFen;
public static class ViewportFit { public static void Attach(RectTransform window) { } }
