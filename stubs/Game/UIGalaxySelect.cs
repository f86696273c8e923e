/* placeholder, owned by helper C */
using UnityEngine.UI;
public class UIGalaxySelect : ManualBehaviour
{
    public Slider starCountSlider;
    public Text starCountText;
    public InputField seedInput;
    public Slider resourceMultiplierSlider;
    public Toggle sandboxToggle;
    public Toggle darkFogToggle;
    public UIButton darkFogDetailBtn;
    public Text addrText;
    public Text propertyMultiplierText;
    public void OnStarCountSliderValueChange(float value) { }
    public void UpdateUIDisplay(GalaxyData galaxy) { }
}
