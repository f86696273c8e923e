/* placeholder, owned by helper A */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class UIReplicatorWindow : ManualBehaviour
{
    public Text currPredictCountText;
    public GameObject currPredictGroup;
    public bool isInstantItem;
    private RecipeProto selectedRecipe;
    private MechaForge mechaForge;
    private List<UIButton> treeDownList;
}
