namespace ValnoDor {

/// <summary>
/// Localisation tokens made from the product id, e.g. "Store_bells_1_Name". Every available item
/// needs all four texts; an empty badge text shows no badge.
/// </summary>
public partial struct StoreItemModel {
  public string NameToken() { return "Store_" + Id + "_Name"; }
  public string BadgeToken() { return "Store_" + Id + "_Badge"; }
  public string SubtitleToken() { return "Store_" + Id + "_Subtitle"; }
  public string DescriptionToken() { return "Store_" + Id + "_Description"; }
}

}
