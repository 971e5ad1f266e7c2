/*
 * Reads and writes one FlatBuffers table that bundles the game's catalog lists (kitties, crafts,
 * dates, treats, jobs, resources, events, shop items, achievements, requirement tiers, cativities,
 * rarity rewards and a knowledge base) plus two single child tables for gacha and taiyaki boost
 * data. Reading starts at GetRootAsUniverseModel, which binds the struct to a position in a
 * ByteBuffer. Each field accessor then finds its field through the table's vtable and returns
 * null, or a length of 0, when the field was never written. Writing runs the other way: build
 * every child table and vector first, then either call CreateUniverseModel or put Add calls
 * between StartUniverseModel and EndUniverseModel, and finally call FinishUniverseModelBuffer to
 * stamp the four-character identifier. The second part of the struct wraps the nullable key
 * lookups in getters that throw KeyNotFoundException, and three taiyaki boost getters try a
 * default entry before throwing.
 */
namespace ValnoDor {

/// <summary>
/// A data model for a universe of assets for ValnoDor.
/// </summary>
public partial struct UniverseModel : FlatBuffers.IFlatbufferObject {
  /// <summary>
  /// Holds the buffer and the absolute position of this table's start. It is the struct's only
  /// state, so a UniverseModel is just a view over bytes held by the ByteBuffer, and nothing can be
  /// read through it until __init or __assign has set this.
  /// </summary>
  private FlatBuffers.Table __p;
  /// <summary>
  /// Exposes the buffer this view reads from, so callers can reach the raw bytes that the accessors
  /// decode.
  /// </summary>
  public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
  /// <summary>
  /// Overload that reads the root into a fresh struct. The buffer's Position must point at the
  /// start of a finished buffer, which is where its root offset is stored.
  /// </summary>
  public static UniverseModel GetRootAsUniverseModel(FlatBuffers.ByteBuffer _bb) { return GetRootAsUniverseModel(_bb, new UniverseModel()); }
  /// <summary>
  /// The 4 bytes at Position hold the root table's offset relative to Position, so the table starts
  /// at that value plus Position. For example, with Position 0 and a stored value of 28, the table
  /// begins at byte 28.
  /// </summary>
  public static UniverseModel GetRootAsUniverseModel(FlatBuffers.ByteBuffer _bb, UniverseModel obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  /// <summary>
  /// Compares the four bytes that follow the root offset with the identifier written by
  /// FinishUniverseModelBuffer. This is a cheap check that a buffer holds this table type before
  /// reading it as one.
  /// </summary>
  public static bool UniverseModelBufferHasIdentifier(FlatBuffers.ByteBuffer _bb) { return FlatBuffers.Table.__has_identifier(_bb, "KCRU"); }
  /// <summary>
  /// Binds the view to table position _i in _bb. _i must be the absolute table start, not a
  /// relative offset, since every field lookup is measured from it.
  /// </summary>
  public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
  /// <summary>
  /// Same as __init, but returns the updated struct, which lets each accessor below build and
  /// return a child view in one expression.
  /// </summary>
  public UniverseModel __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Field slot n sits at vtable offset 4 + 2n, so 4 is slot 0, and __offset returns 0 when the
  /// vtable has no entry, which gives null. Otherwise __vector gives the first element. Each
  /// element is a 4-byte offset, so element j is at start + j*4, and __indirect follows it to the
  /// child table. j is not checked here, so callers must keep 0 &lt;= j &lt; KittiesLength.
  /// </summary>
  public KittyModel? Kitties(int j) { int o = __p.__offset(4); return o != 0 ? (KittyModel?)(new KittyModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  /// <summary>
  /// Reads the vector's length prefix. An absent field yields 0, so a loop from 0 to KittiesLength
  /// walks the list without a separate null check.
  /// </summary>
  public int KittiesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
  /// <summary>
  /// Delegates to KittyModel's key lookup over the vector. In FlatBuffers key support this is a
  /// binary search, so the vector must be stored sorted by the key field. An absent field or an
  /// unknown key both return null.
  /// </summary>
  public KittyModel? KittiesByKey(short key) { int o = __p.__offset(4); return o != 0 ? KittyModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  /// <summary>
  /// Same vector pattern as Kitties at slot 1 (vtable offset 6), with the same index and length
  /// rules.
  /// </summary>
  public CraftModel? Crafts(int j) { int o = __p.__offset(6); return o != 0 ? (CraftModel?)(new CraftModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int CraftsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
  public CraftModel? CraftsByKey(short key) { int o = __p.__offset(6); return o != 0 ? CraftModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  /// <summary>
  /// Slots 2 through 6 (vtable offsets 8 to 16) repeat this pattern. The number passed to __offset
  /// must match the slot used by the matching Add method below, or reads would return another
  /// field's data.
  /// </summary>
  public DateModel? Dates(int j) { int o = __p.__offset(8); return o != 0 ? (DateModel?)(new DateModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int DatesLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
  public DateModel? DatesByKey(short key) { int o = __p.__offset(8); return o != 0 ? DateModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public TreatModel? Treats(int j) { int o = __p.__offset(10); return o != 0 ? (TreatModel?)(new TreatModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int TreatsLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }
  public TreatModel? TreatsByKey(short key) { int o = __p.__offset(10); return o != 0 ? TreatModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public JobModel? Jobs(int j) { int o = __p.__offset(12); return o != 0 ? (JobModel?)(new JobModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int JobsLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }
  public JobModel? JobsByKey(short key) { int o = __p.__offset(12); return o != 0 ? JobModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  /// <summary>
  /// Resources is a separate list at slot 5. Its key lookup searches only this vector, not the
  /// treat or job lists.
  /// </summary>
  public ResourceModel? Resources(int j) { int o = __p.__offset(14); return o != 0 ? (ResourceModel?)(new ResourceModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int ResourcesLength { get { int o = __p.__offset(14); return o != 0 ? __p.__vector_len(o) : 0; } }
  public ResourceModel? ResourcesByKey(short key) { int o = __p.__offset(14); return o != 0 ? ResourceModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public EventModel? Events(int j) { int o = __p.__offset(16); return o != 0 ? (EventModel?)(new EventModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int EventsLength { get { int o = __p.__offset(16); return o != 0 ? __p.__vector_len(o) : 0; } }
  public EventModel? EventsByKey(short key) { int o = __p.__offset(16); return o != 0 ? EventModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  /// <summary>
  /// Gachas is a single child table rather than a list. The field itself stores the offset, so
  /// __indirect is applied to o + bb_pos, the field's absolute position, instead of to a vector
  /// element. Null means the table was built without a Gachas offset.
  /// </summary>
  public GachaModel? Gachas { get { int o = __p.__offset(18); return o != 0 ? (GachaModel?)(new GachaModel()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public GachaStoreItemModel? GachaStoreItems(int j) { int o = __p.__offset(20); return o != 0 ? (GachaStoreItemModel?)(new GachaStoreItemModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int GachaStoreItemsLength { get { int o = __p.__offset(20); return o != 0 ? __p.__vector_len(o) : 0; } }
  /// <summary>
  /// The key type here is byte rather than short, so only ids from 0 to 255 can be looked up. A
  /// short id has to be narrowed by the caller first.
  /// </summary>
  public GachaStoreItemModel? GachaStoreItemsByKey(byte key) { int o = __p.__offset(20); return o != 0 ? GachaStoreItemModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public GiftShopItemModel? GiftShopItems(int j) { int o = __p.__offset(22); return o != 0 ? (GiftShopItemModel?)(new GiftShopItemModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int GiftShopItemsLength { get { int o = __p.__offset(22); return o != 0 ? __p.__vector_len(o) : 0; } }
  public GiftShopItemModel? GiftShopItemsByKey(short key) { int o = __p.__offset(22); return o != 0 ? GiftShopItemModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public StoreItemModel? StoreItems(int j) { int o = __p.__offset(24); return o != 0 ? (StoreItemModel?)(new StoreItemModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int StoreItemsLength { get { int o = __p.__offset(24); return o != 0 ? __p.__vector_len(o) : 0; } }
  /// <summary>
  /// This is the only list keyed by string. The key lookup compares the argument against the stored
  /// string key of each element it probes, so the same sorted-order rule applies, using string
  /// order.
  /// </summary>
  public StoreItemModel? StoreItemsByKey(string key) { int o = __p.__offset(24); return o != 0 ? StoreItemModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public CatsanovaItemModel? Catsanova(int j) { int o = __p.__offset(26); return o != 0 ? (CatsanovaItemModel?)(new CatsanovaItemModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int CatsanovaLength { get { int o = __p.__offset(26); return o != 0 ? __p.__vector_len(o) : 0; } }
  /// <summary>
  /// Catsanova also uses a byte key, so its ids share the 0 to 255 range of the gacha store items.
  /// </summary>
  public CatsanovaItemModel? CatsanovaByKey(byte key) { int o = __p.__offset(26); return o != 0 ? CatsanovaItemModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public AchievementModel? Achievements(int j) { int o = __p.__offset(28); return o != 0 ? (AchievementModel?)(new AchievementModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int AchievementsLength { get { int o = __p.__offset(28); return o != 0 ? __p.__vector_len(o) : 0; } }
  public AchievementModel? AchievementsByKey(short key) { int o = __p.__offset(28); return o != 0 ? AchievementModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  /// <summary>
  /// This is the second single child table and is read the same way as Gachas. The boost getters at
  /// the end of the file read its Kitty, Job and Craft lists through .Value, so they depend on this
  /// field being present.
  /// </summary>
  public TaiyakiBoostModel? TaiyakiBoost { get { int o = __p.__offset(30); return o != 0 ? (TaiyakiBoostModel?)(new TaiyakiBoostModel()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  /// <summary>
  /// Slots 14 through 19 all hold vectors of KittyRequirement. They share an element type but are
  /// separate fields, so each must be filled and searched through its own slot.
  /// </summary>
  public KittyRequirement? StartingKittyRequirements(int j) { int o = __p.__offset(32); return o != 0 ? (KittyRequirement?)(new KittyRequirement()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int StartingKittyRequirementsLength { get { int o = __p.__offset(32); return o != 0 ? __p.__vector_len(o) : 0; } }
  public KittyRequirement? StartingKittyRequirementsByKey(short key) { int o = __p.__offset(32); return o != 0 ? KittyRequirement.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public KittyRequirement? CommonRequirements(int j) { int o = __p.__offset(34); return o != 0 ? (KittyRequirement?)(new KittyRequirement()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int CommonRequirementsLength { get { int o = __p.__offset(34); return o != 0 ? __p.__vector_len(o) : 0; } }
  public KittyRequirement? CommonRequirementsByKey(short key) { int o = __p.__offset(34); return o != 0 ? KittyRequirement.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public KittyRequirement? UncommonRequirements(int j) { int o = __p.__offset(36); return o != 0 ? (KittyRequirement?)(new KittyRequirement()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int UncommonRequirementsLength { get { int o = __p.__offset(36); return o != 0 ? __p.__vector_len(o) : 0; } }
  public KittyRequirement? UncommonRequirementsByKey(short key) { int o = __p.__offset(36); return o != 0 ? KittyRequirement.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public KittyRequirement? RareRequirements(int j) { int o = __p.__offset(38); return o != 0 ? (KittyRequirement?)(new KittyRequirement()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RareRequirementsLength { get { int o = __p.__offset(38); return o != 0 ? __p.__vector_len(o) : 0; } }
  public KittyRequirement? RareRequirementsByKey(short key) { int o = __p.__offset(38); return o != 0 ? KittyRequirement.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public KittyRequirement? LegendaryRequirements(int j) { int o = __p.__offset(40); return o != 0 ? (KittyRequirement?)(new KittyRequirement()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int LegendaryRequirementsLength { get { int o = __p.__offset(40); return o != 0 ? __p.__vector_len(o) : 0; } }
  public KittyRequirement? LegendaryRequirementsByKey(short key) { int o = __p.__offset(40); return o != 0 ? KittyRequirement.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public KittyRequirement? SupremeRequirements(int j) { int o = __p.__offset(42); return o != 0 ? (KittyRequirement?)(new KittyRequirement()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int SupremeRequirementsLength { get { int o = __p.__offset(42); return o != 0 ? __p.__vector_len(o) : 0; } }
  public KittyRequirement? SupremeRequirementsByKey(short key) { int o = __p.__offset(42); return o != 0 ? KittyRequirement.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  /// <summary>
  /// The daily and weekly lists share CativityModel but sit in slots 20 and 21. A key lookup in one
  /// never sees entries of the other.
  /// </summary>
  public CativityModel? DailyCativities(int j) { int o = __p.__offset(44); return o != 0 ? (CativityModel?)(new CativityModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int DailyCativitiesLength { get { int o = __p.__offset(44); return o != 0 ? __p.__vector_len(o) : 0; } }
  public CativityModel? DailyCativitiesByKey(short key) { int o = __p.__offset(44); return o != 0 ? CativityModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  public CativityModel? WeeklyCativites(int j) { int o = __p.__offset(46); return o != 0 ? (CativityModel?)(new CativityModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int WeeklyCativitesLength { get { int o = __p.__offset(46); return o != 0 ? __p.__vector_len(o) : 0; } }
  public CativityModel? WeeklyCativitesByKey(short key) { int o = __p.__offset(46); return o != 0 ? CativityModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  /// <summary>
  /// Slot 22. As with the other lists, RarityRewardsByKey returns null both when the vector is
  /// absent and when no element carries the key.
  /// </summary>
  public RarityRewardModel? RarityRewards(int j) { int o = __p.__offset(48); return o != 0 ? (RarityRewardModel?)(new RarityRewardModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RarityRewardsLength { get { int o = __p.__offset(48); return o != 0 ? __p.__vector_len(o) : 0; } }
  public RarityRewardModel? RarityRewardsByKey(short key) { int o = __p.__offset(48); return o != 0 ? RarityRewardModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }
  /// <summary>
  /// Last field, at slot 23 (vtable offset 50). A new field would need slot 24 and a larger count
  /// in both StartTable calls.
  /// </summary>
  public FreshDeskSolutionModel? KnowledgeBase(int j) { int o = __p.__offset(50); return o != 0 ? (FreshDeskSolutionModel?)(new FreshDeskSolutionModel()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int KnowledgeBaseLength { get { int o = __p.__offset(50); return o != 0 ? __p.__vector_len(o) : 0; } }
  public FreshDeskSolutionModel? KnowledgeBaseByKey(short key) { int o = __p.__offset(50); return o != 0 ? FreshDeskSolutionModel.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }

  /// <summary>
  /// Builds the whole table in one call. Each argument is an offset to an object already written to
  /// the same builder, because a table can't be started while another object is being built. An
  /// argument left at its default has value 0 and is skipped by AddOffset, so that field reads back
  /// as absent.
  /// </summary>
  public static FlatBuffers.Offset<UniverseModel> CreateUniverseModel(FlatBuffers.FlatBufferBuilder builder,
      FlatBuffers.VectorOffset KittiesOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset CraftsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset DatesOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset TreatsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset JobsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset ResourcesOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset EventsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.Offset<GachaModel> GachasOffset = default(FlatBuffers.Offset<GachaModel>),
      FlatBuffers.VectorOffset GachaStoreItemsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset GiftShopItemsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset StoreItemsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset CatsanovaOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset AchievementsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.Offset<TaiyakiBoostModel> TaiyakiBoostOffset = default(FlatBuffers.Offset<TaiyakiBoostModel>),
      FlatBuffers.VectorOffset StartingKittyRequirementsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset CommonRequirementsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset UncommonRequirementsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset RareRequirementsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset LegendaryRequirementsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset SupremeRequirementsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset DailyCativitiesOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset WeeklyCativitesOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset RarityRewardsOffset = default(FlatBuffers.VectorOffset),
      FlatBuffers.VectorOffset KnowledgeBaseOffset = default(FlatBuffers.VectorOffset)) {
    // 24 is the number of field slots, one for each Add method below, and it sets the size of the
    // vtable that EndTable writes.
    builder.StartTable(24);
    // Fields are added from slot 23 down to slot 0. All of them are 4-byte offsets, so the order
    // doesn't change alignment or padding, and each Add records where its field landed so the
    // vtable can point to it.
    UniverseModel.AddKnowledgeBase(builder, KnowledgeBaseOffset);
    UniverseModel.AddRarityRewards(builder, RarityRewardsOffset);
    UniverseModel.AddWeeklyCativites(builder, WeeklyCativitesOffset);
    UniverseModel.AddDailyCativities(builder, DailyCativitiesOffset);
    UniverseModel.AddSupremeRequirements(builder, SupremeRequirementsOffset);
    UniverseModel.AddLegendaryRequirements(builder, LegendaryRequirementsOffset);
    UniverseModel.AddRareRequirements(builder, RareRequirementsOffset);
    UniverseModel.AddUncommonRequirements(builder, UncommonRequirementsOffset);
    UniverseModel.AddCommonRequirements(builder, CommonRequirementsOffset);
    UniverseModel.AddStartingKittyRequirements(builder, StartingKittyRequirementsOffset);
    UniverseModel.AddTaiyakiBoost(builder, TaiyakiBoostOffset);
    UniverseModel.AddAchievements(builder, AchievementsOffset);
    UniverseModel.AddCatsanova(builder, CatsanovaOffset);
    UniverseModel.AddStoreItems(builder, StoreItemsOffset);
    UniverseModel.AddGiftShopItems(builder, GiftShopItemsOffset);
    UniverseModel.AddGachaStoreItems(builder, GachaStoreItemsOffset);
    UniverseModel.AddGachas(builder, GachasOffset);
    UniverseModel.AddEvents(builder, EventsOffset);
    UniverseModel.AddResources(builder, ResourcesOffset);
    UniverseModel.AddJobs(builder, JobsOffset);
    UniverseModel.AddTreats(builder, TreatsOffset);
    UniverseModel.AddDates(builder, DatesOffset);
    UniverseModel.AddCrafts(builder, CraftsOffset);
    UniverseModel.AddKitties(builder, KittiesOffset);
    // Closes the table begun above. The returned offset is what FinishUniverseModelBuffer, or a
    // parent table, takes.
    return UniverseModel.EndUniverseModel(builder);
  }

  /// <summary>
  /// For manual building: after this, call any subset of the Add methods, then EndUniverseModel. No
  /// vector or child table may be created between those calls.
  /// </summary>
  public static void StartUniverseModel(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(24); }
  /// <summary>
  /// AddOffset(slot, value, 0) writes nothing when value equals the default 0, unless the builder
  /// is set to force defaults. That is how an omitted list becomes an absent field.
  /// </summary>
  public static void AddKitties(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset KittiesOffset) { builder.AddOffset(0, KittiesOffset.Value, 0); }
  /// <summary>
  /// Builds a vector of 4-byte offsets aligned to 4. The builder writes from the back of its buffer
  /// toward the front, so elements are added from the last index down. For data [a, b, c] it adds
  /// c, b, a, and Kitties(0) later reads a. An empty array gives a present vector of length 0. For
  /// KittiesByKey to work, data must already be in key order, since nothing here sorts it.
  /// </summary>
  public static FlatBuffers.VectorOffset CreateKittiesVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<KittyModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  /// <summary>
  /// Starts a vector to be filled by hand. The caller adds numElems offsets with builder.AddOffset
  /// in reverse order, then calls builder.EndVector() to get the VectorOffset for AddKitties.
  /// </summary>
  public static void StartKittiesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddCrafts(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset CraftsOffset) { builder.AddOffset(1, CraftsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateCraftsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<CraftModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  /// <summary>
  /// Every Start...Vector method here uses element size 4 and alignment 4, matching the offset
  /// elements the readers step through at j * 4.
  /// </summary>
  public static void StartCraftsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddDates(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset DatesOffset) { builder.AddOffset(2, DatesOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateDatesVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<DateModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartDatesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddTreats(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset TreatsOffset) { builder.AddOffset(3, TreatsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateTreatsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<TreatModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartTreatsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddJobs(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset JobsOffset) { builder.AddOffset(4, JobsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateJobsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<JobModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartJobsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddResources(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset ResourcesOffset) { builder.AddOffset(5, ResourcesOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateResourcesVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<ResourceModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartResourcesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddEvents(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset EventsOffset) { builder.AddOffset(6, EventsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateEventsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EventModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartEventsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  /// <summary>
  /// Takes a table offset rather than a vector offset. The GachaModel must have been ended with its
  /// own End method before this table was started.
  /// </summary>
  public static void AddGachas(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<GachaModel> GachasOffset) { builder.AddOffset(7, GachasOffset.Value, 0); }
  public static void AddGachaStoreItems(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset GachaStoreItemsOffset) { builder.AddOffset(8, GachaStoreItemsOffset.Value, 0); }
  /// <summary>
  /// Element order matters here as for Kitties: GachaStoreItems(j) and GetGachaStoreItem read by
  /// position, so an array index becomes the read index.
  /// </summary>
  public static FlatBuffers.VectorOffset CreateGachaStoreItemsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<GachaStoreItemModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartGachaStoreItemsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddGiftShopItems(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset GiftShopItemsOffset) { builder.AddOffset(9, GiftShopItemsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateGiftShopItemsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<GiftShopItemModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartGiftShopItemsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddStoreItems(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset StoreItemsOffset) { builder.AddOffset(10, StoreItemsOffset.Value, 0); }
  /// <summary>
  /// The string keys must already be in the order the string key lookup expects, since data is
  /// written exactly as given.
  /// </summary>
  public static FlatBuffers.VectorOffset CreateStoreItemsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<StoreItemModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartStoreItemsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddCatsanova(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset CatsanovaOffset) { builder.AddOffset(11, CatsanovaOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateCatsanovaVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<CatsanovaItemModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartCatsanovaVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddAchievements(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset AchievementsOffset) { builder.AddOffset(12, AchievementsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateAchievementsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<AchievementModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartAchievementsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  /// <summary>
  /// Slot 13 holds a table offset, as Gachas does. When this is omitted, TaiyakiBoost reads back as
  /// null.
  /// </summary>
  public static void AddTaiyakiBoost(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<TaiyakiBoostModel> TaiyakiBoostOffset) { builder.AddOffset(13, TaiyakiBoostOffset.Value, 0); }
  public static void AddStartingKittyRequirements(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset StartingKittyRequirementsOffset) { builder.AddOffset(14, StartingKittyRequirementsOffset.Value, 0); }
  /// <summary>
  /// Each requirement tier in slots 14 to 19 gets its own Create, Start and Add methods, all taking
  /// KittyRequirement offsets. One requirement offset may appear in several tiers' arrays, since
  /// each vector stores only offsets.
  /// </summary>
  public static FlatBuffers.VectorOffset CreateStartingKittyRequirementsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<KittyRequirement>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartStartingKittyRequirementsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddCommonRequirements(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset CommonRequirementsOffset) { builder.AddOffset(15, CommonRequirementsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateCommonRequirementsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<KittyRequirement>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartCommonRequirementsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddUncommonRequirements(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset UncommonRequirementsOffset) { builder.AddOffset(16, UncommonRequirementsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateUncommonRequirementsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<KittyRequirement>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartUncommonRequirementsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddRareRequirements(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset RareRequirementsOffset) { builder.AddOffset(17, RareRequirementsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateRareRequirementsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<KittyRequirement>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRareRequirementsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddLegendaryRequirements(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset LegendaryRequirementsOffset) { builder.AddOffset(18, LegendaryRequirementsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateLegendaryRequirementsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<KittyRequirement>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartLegendaryRequirementsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddSupremeRequirements(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset SupremeRequirementsOffset) { builder.AddOffset(19, SupremeRequirementsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateSupremeRequirementsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<KittyRequirement>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartSupremeRequirementsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddDailyCativities(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset DailyCativitiesOffset) { builder.AddOffset(20, DailyCativitiesOffset.Value, 0); }
  /// <summary>
  /// Daily and weekly cativity vectors are built separately even though they share an element type,
  /// and each is added through its own slot.
  /// </summary>
  public static FlatBuffers.VectorOffset CreateDailyCativitiesVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<CativityModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartDailyCativitiesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddWeeklyCativites(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset WeeklyCativitesOffset) { builder.AddOffset(21, WeeklyCativitesOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateWeeklyCativitesVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<CativityModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartWeeklyCativitesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddRarityRewards(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset RarityRewardsOffset) { builder.AddOffset(22, RarityRewardsOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateRarityRewardsVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<RarityRewardModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRarityRewardsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  /// <summary>
  /// Slot 23 is the highest index and must stay below the 24 passed to StartTable, which sizes the
  /// slot list.
  /// </summary>
  public static void AddKnowledgeBase(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset KnowledgeBaseOffset) { builder.AddOffset(23, KnowledgeBaseOffset.Value, 0); }
  public static FlatBuffers.VectorOffset CreateKnowledgeBaseVector(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FreshDeskSolutionModel>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartKnowledgeBaseVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  /// <summary>
  /// EndTable writes the vtable, reusing an identical earlier one if the builder finds it, and
  /// returns the table's position. Wrapping it as a typed offset means it can only be passed where
  /// a UniverseModel offset is expected.
  /// </summary>
  public static FlatBuffers.Offset<UniverseModel> EndUniverseModel(FlatBuffers.FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new FlatBuffers.Offset<UniverseModel>(o);
  }
  /// <summary>
  /// Writes the root offset and the four-character identifier that UniverseModelBufferHasIdentifier
  /// checks. After this, the builder's bytes form a complete buffer that GetRootAsUniverseModel can
  /// read from its data position.
  /// </summary>
  public static void FinishUniverseModelBuffer(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<UniverseModel> offset) { builder.Finish(offset.Value, "KCRU"); }
};

/// <summary>
/// This class is intended to be a simple wrapper around the flatbuffer data classes.
/// It provides methods to return data asserting that the members are not-null. This will
/// be useful when being very defensive is needed, and the key is known to exist. Hopefully this
/// can eliminate some if/else usage when it is provably unnecessary.
/// </summary>
public partial struct UniverseModel {
  /// <summary>
  /// Turns the nullable lookup into a hard requirement: a found kitty is returned, and any miss
  /// throws KeyNotFoundException. The D4 format pads the id to four digits, so id 7 prints as
  /// [0007] and -5 as [-0005].
  /// </summary>
  public KittyModel GetKitty(short id) {
    // KittiesByKey already returns null for an absent vector, so the single HasValue test covers
    // both an empty catalog and an unknown id.
    KittyModel? result = this.KittiesByKey(id);
    if (result.HasValue)
      return result.Value;
    else
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find kitty with id [{0:D4}]", id));
  }

  /// <summary>
  /// Same pattern as GetKitty, for crafts. Use CraftsByKey directly when a missing id is an
  /// expected case, since this throws instead of returning null.
  /// </summary>
  public CraftModel GetCraft(short id) {
    CraftModel? result = this.CraftsByKey(id);
    if (result.HasValue)
      return result.Value;
    else
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find craft with id [{0:D4}]", id));
  }

  /// <summary>
  /// Dates use the same short key and the same D4 padding in the message.
  /// </summary>
  public DateModel GetDate(short id) {
    DateModel? result = this.DatesByKey(id);
    if (result.HasValue )
      return result.Value;
    else
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find date with id [{0:D4}]", id));
  }

  /// <summary>
  /// The argument goes straight to TreatsByKey, so it must be whatever key the treat list is sorted
  /// on.
  /// </summary>
  public TreatModel GetTreat(short resourceId) {
    TreatModel? result = this.TreatsByKey(resourceId);
    if (result.HasValue )
      return result.Value;
    else
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find treat with resource id [{0:D4}]", resourceId));
  }

  /// <summary>
  /// Jobs follow the same key-or-throw rule; the message pads the id as in GetKitty.
  /// </summary>
  public JobModel GetJob(short id) {
    JobModel? result = this.JobsByKey(id);
    if (result.HasValue )
      return result.Value;
    else
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find job with id [{0:D4}]", id));
  }

  /// <summary>
  /// Resources follow the same key-or-throw rule.
  /// </summary>
  public ResourceModel GetResource(short id) {
    ResourceModel? result = this.ResourcesByKey(id);
    if (result.HasValue )
      return result.Value;
    else
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find resource with id [{0:D4}]", id));
  }

  /// <summary>
  /// Events follow the same key-or-throw rule.
  /// </summary>
  public EventModel GetEvent(short id) {
    EventModel? result = this.EventsByKey(id);
    if (result.HasValue )
      return result.Value;
    else
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find event with id [{0:D4}]", id));
  }

  /// <summary>
  /// Reads the gacha rewards through the Gachas child table. .Value requires that table to be
  /// present; if it is absent, Nullable throws InvalidOperationException before any key search. The
  /// byte id also prints with D4, so 12 shows as [0012].
  /// </summary>
  public GachaRewardModel GetGachaReward(byte id) {
    GachaRewardModel? result = this.Gachas.Value.RewardsByKey(id);
    if (result.HasValue )
      return result.Value;
    else
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find gacha reward with id [{0:D4}]", id));
  }

  /// <summary>
  /// id is used as a position in GachaStoreItems, not as a key. GachaStoreItems(id) returns a value
  /// whenever the vector field exists, so the exception is reached only when the field is absent.
  /// id must lie in 0 to GachaStoreItemsLength - 1 for the read to land on an element.
  /// </summary>
  public GachaStoreItemModel GetGachaStoreItem(int id) {
    GachaStoreItemModel? result = this.GachaStoreItems(id);
    if (result.HasValue)
      return result.Value;
    else
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find gacha store item [{0}]", id));
  }

  /// <summary>
  /// Plain {0} formatting is used here, so the id prints without padding; 7 shows as [7].
  /// </summary>
  public GiftShopItemModel GetGiftShopItem(short id) {
    GiftShopItemModel? result = this.GiftShopItemsByKey(id);
    if(result.HasValue)
      return result.Value;
    else
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find gift shop item [{0}]", id));
  }

  /// <summary>
  /// The string key prints as given inside the brackets; the lookup uses the string order of the
  /// StoreItems vector.
  /// </summary>
  public StoreItemModel GetStoreItem(string id) {
    StoreItemModel? result = this.StoreItemsByKey(id);
    if(result.HasValue)
      return result.Value;
    else
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find real money store item [{0}]", id));
  }

  /// <summary>
  /// Looks for a boost matching the given date and falls back to the entry stored under key 0 as a
  /// shared default; it throws only when both are missing. For date 3 with no matching entry but a
  /// key-0 entry, the key-0 boost is returned. For date 0 with no entry, both searches use the same
  /// key and the method throws.
  /// </summary>
  public KittyTaiyakiBoostModel GetKittyTaiyakiBoost(short date) {
    KittyTaiyakiBoostModel? result = null;
    // TaiyakiBoost.Value is read on each search. If the buffer has no TaiyakiBoost table, this
    // throws InvalidOperationException rather than KeyNotFoundException.
    result = this.TaiyakiBoost.Value.KittyByKey(date);
    if (result.HasValue)
      return result.Value;

    // Got nothing, look for the flat one
    result = this.TaiyakiBoost.Value.KittyByKey(0);
    // Key 0 is the default for kitty boosts, while the job and craft boosts below use -1. A
    // default kitty entry must therefore be stored under 0 and sorted with the rest.
    if (result.HasValue)
      return result.Value;

    throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find taiyaki boost for kitty date [{0}] nor could I find the default boost value.", date));
  }

  /// <summary>
  /// Same two-step search for jobs, with -1 as the default key. For job 12 with no entry of its
  /// own, the entry keyed -1 is returned; passing -1 itself repeats the same search and throws if
  /// that entry is missing.
  /// </summary>
  public StandardTaiyakiBoostModel GetJobTaiyakiBoost(short id) {
    StandardTaiyakiBoostModel? result = null;
    result = this.TaiyakiBoost.Value.JobByKey(id);
    if (result.HasValue)
      return result.Value;

    // Got nothing, look for the flat one
    result = this.TaiyakiBoost.Value.JobByKey(-1);
    // The default entry keyed -1 must sit in its sorted place in the job list like any other
    // entry, or the key search can miss it.
    if (result.HasValue)
      return result.Value;

    throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find taiyaki boost for job [{0}] nor could I find the default boost value.", id));
  }

  /// <summary>
  /// Craft boosts use the same fallback rule and the same -1 default key as jobs, read from the
  /// Craft list of the TaiyakiBoost table.
  /// </summary>
  public StandardTaiyakiBoostModel GetCraftTaiyakiBoost(short id) {
    StandardTaiyakiBoostModel? result = null;
    result = this.TaiyakiBoost.Value.CraftByKey(id);
    if (result.HasValue)
      return result.Value;

    // Got nothing, look for the flat one
    result = this.TaiyakiBoost.Value.CraftByKey(-1);
    // As with jobs, the default craft entry keyed -1 must be in sorted position for this second
    // search to find it.
    if (result.HasValue)
      return result.Value;

    throw new System.Collections.Generic.KeyNotFoundException(string.Format("Cannot find taiyaki boost for craft [{0}] nor could I find the default boost value.", id));
  }
}

}
