namespace ValnoDor {

/// <summary>
/// Localisation token made from the date id, e.g. "Date_1_Name".
/// </summary>
public partial struct DateModel {
  public string NameToken() { return "Date_" + Id + "_Name"; }
}

}
