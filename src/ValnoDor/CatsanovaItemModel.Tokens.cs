namespace ValnoDor {

/// <summary>
/// Localisation token made from the level, e.g. "Catsanova_1_Name".
/// </summary>
public partial struct CatsanovaItemModel {
  public string NameToken() { return "Catsanova_" + Id + "_Name"; }
}

}
