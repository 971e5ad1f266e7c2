namespace ValnoDor {

/// <summary>
/// A requirement has no id, so its token is made from its type and target, e.g.
/// "Requirement_JobLevel_1_Name".
/// </summary>
public partial struct RequirementBundle {
  public string NameToken() { return "Requirement_" + Requirement + "_" + Target + "_Name"; }
}

}
