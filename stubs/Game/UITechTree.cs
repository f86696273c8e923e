/* placeholder, owned by helper B */
public class UITechTree : ManualBehaviour { public void RefreshDataValueText() { } }
