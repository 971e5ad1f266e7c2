namespace ValnoDor {

/// <summary>
/// Localisation token made from the craft id, e.g. "Craft_1_Name".
/// </summary>
public partial struct CraftModel {
  public string NameToken() { return "Craft_" + Id + "_Name"; }
}

}
