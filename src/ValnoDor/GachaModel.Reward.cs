namespace ValnoDor {

/// <summary>
/// The value of a reward type at a level, from Rewards keyed by (byte)reward; level is 1-based.
/// A reward type missing from the data throws InvalidOperationException.
/// </summary>
public partial struct GachaModel {
  public long Reward(GachaReward reward, byte level) { return RewardsByKey((byte)reward).Value.Value(level - 1); }
}

}
