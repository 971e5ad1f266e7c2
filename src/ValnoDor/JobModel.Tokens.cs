namespace ValnoDor {

/// <summary>
/// Localisation token made from the job id, e.g. "Job_1_Name".
/// </summary>
public partial struct JobModel {
  public string NameToken() { return "Job_" + Id + "_Name"; }
}

}
