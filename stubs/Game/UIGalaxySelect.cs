/*
 * Stand-in for the game's new game screen (not the game itself): its setting rows in one panel,
 * each control in a row of its own, a row every 36 units; the star count slider, whose change
 * makes a new galaxy, and the preview of that galaxy in the screen's virtual starmap.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The new game screen: the galaxy's settings and a preview of the galaxy they make.</summary>
public class UIGalaxySelect : ManualBehaviour
{
    public Slider starCountSlider;
    public Text starCountText;
    public InputField seedInput;
    public Slider resourceMultiplierSlider;
    public Toggle sandboxToggle;
    public Toggle darkFogToggle;
    /// <summary>Beside the Dark Fog row, in the panel rather than in the row.</summary>
    public UIButton darkFogDetailBtn;
    public Text addrText;
    /// <summary>A row of the panel by itself.</summary>
    public Text propertyMultiplierText;
    public UIVirtualStarmap starmap;

    /// <summary>The screen's prefab, in place before the screen is created, as a loaded prefab
    /// is: patches on _OnCreate find its rows already there.</summary>
    private void Awake()
    {
        starmap = Child(transform, "starmap", 600, 600).gameObject.AddComponent<UIVirtualStarmap>();
        Transform panel = Child(transform, "setting-group", 400, 360);
        seedInput = Row<InputField>(panel, "seed", 160, typeof(Image));
        seedInput.textComponent = Child(seedInput.transform, "Text", 120, 20, 0, 0, typeof(Text)).GetComponent<Text>();
        starCountSlider = Row<Slider>(panel, "star-count", 124);
        starCountText = Child(starCountSlider.transform.parent, "value", 40, 20, 150, 0, typeof(Text)).GetComponent<Text>();
        starCountSlider.minValue = 32;
        starCountSlider.maxValue = 64;
        starCountSlider.wholeNumbers = true;
        starCountSlider.value = 48;
        resourceMultiplierSlider = Row<Slider>(panel, "resource-multiplier", 88);
        sandboxToggle = Row<Toggle>(panel, "sandbox", 52);
        darkFogToggle = Row<Toggle>(panel, "dark-fog", 16);
        darkFogDetailBtn = Child(panel, "dark-fog-detail", 60, 20, 240, 16, typeof(Button), typeof(UIButton)).GetComponent<UIButton>();
        addrText = Row<Text>(panel, "address", -20);
        propertyMultiplierText = Child(panel, "property-multiplier", 400, 20, 0, -56, typeof(Text)).GetComponent<Text>();
    }

    /// <summary>A row of the panel, 30 high at the given height, holding a control of type T.</summary>
    private static T Row<T>(Transform panel, string name, float y, params System.Type[] more) where T : Component
        => Child(Child(panel, name, 400, 30, 0, y), "control", 200, 20, 0, 0, [typeof(T), .. more]).GetComponent<T>();

    /// <summary>The game's start: the star count slider makes a new galaxy when moved.</summary>
    protected override void _OnCreate() => starCountSlider.onValueChanged.AddListener(OnStarCountSliderValueChange);

    /// <summary>Opening shows the galaxy of the current settings.</summary>
    protected override void _OnOpen() => OnStarCountSliderValueChange(starCountSlider.value);

    /// <summary>The screen's frame; its preview's animation is not stood in for.</summary>
    protected override void _OnUpdate() { }

    /// <summary>The slider's listener: a new galaxy of that many stars, previewed.</summary>
    public void OnStarCountSliderValueChange(float value) => SetStarmapGalaxy(new GalaxyData { starCount = (int)value });

    /// <summary>The galaxy preview: the galaxy goes to the starmap and its settings are shown.</summary>
    public void SetStarmapGalaxy(GalaxyData galaxy)
    {
        starmap.galaxyData = galaxy;
        UpdateUIDisplay(galaxy);
    }

    /// <summary>Shows the galaxy's settings. The text shows the slider's value, so a galaxy of
    /// more stars than the slider's range shows the clamped count.</summary>
    public void UpdateUIDisplay(GalaxyData galaxy)
    {
        // Off while the slider follows the galaxy, so that showing a galaxy makes no other.
        starCountSlider.onValueChanged.RemoveListener(OnStarCountSliderValueChange);
        starCountSlider.value = galaxy.starCount;
        starCountSlider.onValueChanged.AddListener(OnStarCountSliderValueChange);
        starCountText.text = starCountSlider.value.ToString();
    }
}
