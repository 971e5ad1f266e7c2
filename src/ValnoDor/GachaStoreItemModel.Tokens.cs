namespace ValnoDor {

/// <summary>
/// Localisation tokens made from the item id, e.g. "GachaItem_0_Name".
/// </summary>
public partial struct GachaStoreItemModel {
  public string NameToken() { return "GachaItem_" + Id + "_Name"; }
  public string DescriptionToken() { return "GachaItem_" + Id + "_Description"; }
}

}
