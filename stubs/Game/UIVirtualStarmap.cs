/* placeholder, owned by helper C */
public class UIVirtualStarmap : ManualBehaviour { public GalaxyData galaxyData { get; set; } }
