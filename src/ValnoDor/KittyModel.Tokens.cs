namespace ValnoDor {

/// <summary>
/// Localisation tokens made from the kitty id, e.g. "Kitty_1_Name", "Kitty_1_Date_Great",
/// "Kitty_1_Talk_0".
/// </summary>
public partial struct KittyModel {
  public string NameToken() { return "Kitty_" + Id + "_Name"; }
  public string DescriptionToken() { return "Kitty_" + Id + "_Description"; }
  public string PopupToken() { return "Kitty_" + Id + "_Popup"; }
  public string DateToken(SuccessRating rating) { return "Kitty_" + Id + "_Date_" + rating; }
  public string TickleToken(SuccessRating rating) { return "Kitty_" + Id + "_Tickle_" + rating; }
  public string GiftToken(SuccessRating rating) { return "Kitty_" + Id + "_Gift_" + rating; }
  /// <summary>
  /// index is Level / 2, so 0 to 5.
  /// </summary>
  public string TalkToken(int index) { return "Kitty_" + Id + "_Talk_" + index; }
  public string UpgradeToken(int index) { return "Kitty_" + Id + "_Upgrade_" + index; }
}

}
