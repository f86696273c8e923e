/* placeholder, owned by helper G */
public class UIStarmap : ManualBehaviour { protected override void _OnOpen() { } protected override void _OnClose() { } }
