namespace ValnoDor {

/// <summary>
/// Localisation token made from the achievement id, e.g. "Achievement_1_Name".
/// </summary>
public partial struct AchievementModel {
  public string NameToken() { return "Achievement_" + Id + "_Name"; }
}

}
