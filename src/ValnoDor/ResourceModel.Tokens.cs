namespace ValnoDor {

/// <summary>
/// Localisation tokens made from the resource id, e.g. "Resource_4_Singular" and "Resource_4_Plural".
/// </summary>
public partial struct ResourceModel {
  public string SingularToken() { return "Resource_" + Id + "_Singular"; }
  public string PluralToken() { return "Resource_" + Id + "_Plural"; }
  /// <summary>
  /// Singular for exactly 1, plural otherwise (0 included). The callers pass int, uint, long,
  /// short and double, which all convert to double.
  /// </summary>
  public string SingularOrPluralToken(double quantity) { return quantity == 1 ? SingularToken() : PluralToken(); }
}

}
