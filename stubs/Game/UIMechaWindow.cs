/* placeholder, owned by helper B */
public class UIMechaWindow : ManualBehaviour { public void UpdateProps() { } }
