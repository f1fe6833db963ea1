/*
 * Turns a budget configuration into placed gameplay props for a generated base, and spawns the
 * starting characters. For a zone, GenerateZone runs four steps in order. PrepareBudget turns item
 * counts into loot tasks, then into lootable, utility and scenery props grouped by room tag in
 * PropsByTag. PrepareBuildingsMaxLoot splits each tag's loot over buildings. ThrowProps finds or
 * creates a room per tag and fills it through FillRoomByPropsByTag and InsertPropInRoom.
 * FillOtherRooms gives leftover rooms a template and scenery. A room must go through FillRoom
 * first, since that registers the InterriorGenerator in roomGenerators that InsertPropInRoom looks
 * up.
 */
using System;
using System.Collections.Generic;
using Balance;
using static Balance.ItemBudgetTable;
using UnityEngine;
using UniLinq;
using Random = System.Random;
using EngineExtensions;

public class GameplayGenerator
{
    /// <summary>
    /// Treats two prop entities as equal only when both carry lantern props and share the same
    /// props object; any other pair is unequal, so Distinct keeps every non-lantern entity apart.
    /// Hashing by the props object keeps equal entities in one bucket. FillLanterns passes only
    /// lantern entities, so Distinct yields one entity per lantern type.
    /// </summary>
    private class LanternComparer : IEqualityComparer<PropsEntity>
    {
        public bool Equals(PropsEntity x, PropsEntity y)
        {
            if (x.Props is LanternProps && y.Props is LanternProps)
            {
                return x.Props == y.Props;
            }

            return false;
        }

        public int GetHashCode(PropsEntity x)
        {
            return x.Props.GetHashCode();
        }
    }
	
    /// <summary>
    /// Holds one tag's props split by kind: lootable and utility as ready entities, scenery as
    /// plain props descriptions that can be placed any number of times.
    /// </summary>
    private class PropsByType
    {
        public PropsByType()
        {
            Lootable = new List<PropsEntity>();
            Utility = new List<PropsEntity>();
            Scenery = new List<CommonProps>();
        }

        public List<PropsEntity> Lootable { get; private set; }

        public List<PropsEntity> Utility { get; private set; }
        public List<CommonProps> Scenery { get; private set; }

        /// <summary>
        /// Scenery is left out, so loops that run while GetCountForTag is above zero end once
        /// lootable and utility props are used up or cleared, however much scenery remains.
        /// </summary>
        public int Count { get { return Lootable.Count + Utility.Count; } }
    }

    /// <summary>
    /// Groups a budget's props by room tag; the shared Random decides which tag an entity lands
    /// under.
    /// </summary>
    private class PropsByTag
    {
        private readonly Random rand;

        public PropsByTag(List<PropsEntity> lootable, List<PropsEntity> utility, List<CommonProps> scenery, IEnumerable<RoomTag> suitableTags, Random rand)
        {
            this.rand = rand;

            Props = new Dictionary<RoomTag, PropsByType>();

            // Each call tags its entities with their kind and writes its own report, so one budget
            // can log up to three reports.
            FillSelf(lootable, PropsType.Lootable, suitableTags);
            FillSelf(utility, PropsType.Utility, suitableTags);
            FillSelf(scenery, PropsType.Scenery, suitableTags);
        }

        public Dictionary<RoomTag, PropsByType> Props { get; private set; }

        /// <summary>
        /// Takes a non-generic sequence so the same loop serves lists of entities and lists of
        /// plain scenery props; the type argument says which bucket receives each item.
        /// </summary>
        private void FillSelf(System.Collections.IEnumerable propsEntities, PropsType type, IEnumerable<RoomTag> suitableTags)
        {
            List<string> warnings = new List<string>();
            List<string> errors = new List<string>();

            foreach (object obj in propsEntities)
            {
                PropsEntity entity = obj as PropsEntity;
                if (entity != null) {
                    // The kind set here is what InsertPropInRoom later reads to apply the
                    // per-building loot cap.
                    entity.type = type;
                }

                // Scenery items are props themselves; entities are mapped to the props they were
                // made from, whose roomTags decide placement.
                CommonProps props = obj is CommonProps ? (CommonProps) obj : ((PropsEntity    ) obj).Props;

                var propsTags = props.roomTags.Intersect(suitableTags).ToList();
                // A prop whose tags share nothing with the suitable ones is dropped. For an entity
                // this is an error, and GenLog.Fatal is called first when it belongs to a quest;
                // for scenery it is only a warning.
                if (propsTags.Count == 0)
                {
                    if(obj is PropsEntity)
                    {
                        PropsEntity objEnt = obj as PropsEntity;
                        var err = string.Format("Can't find suitable tag for {0} entity", objEnt.Props.name);
                        if (objEnt.IsQuest)
                            GenLog.Fatal(err);
                        errors.Add(err);
                    }
                    else
                    {
                        CommonProps objProp = obj as CommonProps;
                        warnings.Add(string.Format("Can't find suitable tag for {0} props", objProp.name));
                    }
                }
                else
                {
                    // An entity is a single object, so it keeps one randomly chosen tag and sits
                    // in exactly one bucket, while scenery stays listed under every matching tag.
                    // Example: with tags A and B both suitable, a scenery prop is offered under A
                    // and B, an entity under just one of them.
                    if(obj is PropsEntity)
                    {
                        var tag = propsTags.RandomChoice(rand);
                        propsTags.Clear();
                        propsTags.Add(tag);
                    }

                    foreach (var tag in propsTags)
                    {
                        PropsByType byType;
                        // Buckets are made on first use, so only tags that received at least one
                        // prop appear as keys.
                        if (!Props.TryGetValue(tag, out byType))
                        {
                            byType = new PropsByType();
                            Props[tag] = byType;
                        }

                        switch (type)
                        {
                            case PropsType.Lootable:
                                byType.Lootable.Add((PropsEntity) obj);
                                break;
                            case PropsType.Utility:
                                byType.Utility.Add((PropsEntity) obj);
                                break;
                            case PropsType.Scenery:
                                byType.Scenery.Add((CommonProps) obj);
                                break;
                        }
                    }

                }
            }

            // The report is written only when something was dropped.
            if (errors.Count > 0 || warnings.Count > 0)
            {
                GenLog.Begin("BudgetReport: {0} errors and {1} warnings", errors.Count, warnings.Count);
                if (errors.Count > 0)
                    GenLog.List("ERRORS", errors);
                if (warnings.Count > 0)
                    GenLog.List("WARNINGS", warnings);
                GenLog.End();
            }
        }

        /// <summary>
        /// Indexes the dictionary directly, which throws KeyNotFoundException for a tag without a
        /// bucket; both ThrowProps overloads pass keys taken from Props itself.
        /// </summary>
        public int GetCountForTag(RoomTag tag)
        {
            return Props[tag].Count;
        }
    }

    private readonly ArcticBaseEntity entity;
    private readonly ArcticBaseConfig config;
    /// <summary>
    /// Seeds rand and also supplies the seed of each InterriorGenerator and the random source for
    /// door, window and lantern entities.
    /// </summary>
    private readonly DungeonArchitect.Utils.PMRandom random;
    private readonly ShapeGenerator shapeGen;

    /// <summary>
    /// Drives the choices made by this class's own logic: budgets, tag picks, room choice, counts
    /// and shuffles.
    /// </summary>
    private Random rand;

    /// <summary>
    /// Keyed by room shape. FillRoom adds one generator per room through PrepareInterriorGenerator,
    /// and Dictionary.Add throws if the same shape is filled twice. InsertPropInRoom and
    /// ClearInterriorGenerators read it.
    /// </summary>
    public Dictionary<RoomShape, InterriorGenerator> roomGenerators = new Dictionary<RoomShape, InterriorGenerator>();

    public GameplayGenerator(ArcticBaseEntity entity, ArcticBaseConfig config, DungeonArchitect.Utils.PMRandom random, ShapeGenerator shapeGen)
    {
        this.entity = entity;
        this.config = config;
        this.random = random;
        this.shapeGen = shapeGen;
        // Seeding once here ties the whole run to the PMRandom's state at construction, so the
        // order of later calls decides every outcome.
        this.rand   = new Random(random.GetNextUniformInt());
    }

    /// <summary>
    /// Yields one "label:count" line per distinct key, taking the label from the first item with
    /// that key and counting all items whose key equals it. Example: names a, b, a give "a:2" and
    /// "b:1". The count rescans the list for each key, and the result is lazy, so it is computed
    /// when the log reads it.
    /// </summary>
    private IEnumerable<string> DistinctCount<T, A>(IEnumerable<T> list,
                                                    Func<T, string> str,
                                                    Func<T, A> by)
    {
        return list.DistinctBy(by).Select(i => str(i) + ":" + list.Count(ii => by(i).Equals(by(ii))));
    }

    /// <summary>
    /// Uses the label as its own key, so items with equal labels merge into one line.
    /// </summary>
    private IEnumerable<string> DistinctCount<T>(IEnumerable<T> list, Func<T, string> str)
    {
        return DistinctCount<T, string>(list, str, str);
    }

    /// <summary>
    /// Joins the mapped items with single spaces and no trailing space; an empty sequence gives an
    /// empty string. Example: 1, 2, 3 mapped with ToString give "1 2 3".
    /// </summary>
    public static string LinearList<T>(IEnumerable<T> list, Func<T, string> func)
    {
        var res = string.Empty;
        var first = true;
        foreach (var item in list)
        {
            if(first)
            {
                first = false;
            }
            else
            {
                res += " ";
            }
            res += func(item);
        }
        return res;
    }

    /// <summary>
    /// Builds the props for one budget in four steps: item counts, loot tasks that deliver them,
    /// entities carrying those tasks plus utility entities, and finally grouping with scenery by
    /// tag. A zone adds its chosen target budget, whose items and utilities are all marked as
    /// quest; isQuest marks the budget's own loot and utilities too. The GenLog sections opened
    /// here close before returning.
    /// </summary>
    private PropsByTag PrepareBudget(ArcticBudgetConfig budget, IEnumerable<RoomTag> suitableTags, ZoneShape zone = null, bool isQuest = false)
    {
        GenLog.Begin(budget.name);

        Profile.Interval("PrepareBudget::GenerateItems");
        // Without a zone there is no target budget, so building-level calls get only the budget's
        // own props.
        ArcticTargetConfig targetConfig = zone == null ? null : zone.entity.ChoosenTargetBudget;
        // The character count is passed to item generation here, while the target's items below
        // are generated with 1.
        List<ItemBudget> loots = budget.ItemBudget.GenerateItems(rand, config.characters.Count);

        if(isQuest)
            loots.ForEach((l)=>l.isQuest = true);

        GenLog.List("LOOT", loots.Select(l => l.item.name + ":" + l.count));
        if (targetConfig != null && targetConfig.Items != null)
        {
            List<ItemBudget> targetItemBudgets = targetConfig.Items.GenerateItems(rand, 1);
            GenLog.List(targetConfig.name, targetItemBudgets.Select(l => l.item.name + ":" + l.count));

            targetItemBudgets.ForEach((l) => l.isQuest = true);
            loots.AddRange(targetItemBudgets);
        }

        // The pool of props that can carry loot: the budget's loot props followed by the target's.
        List<CommonProps> loot = new List<CommonProps>();
        loot.AddRange(budget.AllProps.Loot.Props);

        if (targetConfig != null &&
            targetConfig.AllProps != null &&
            targetConfig.AllProps.Loot != null)
        {
            loot.AddRange(targetConfig.AllProps.Loot.Props);
        }

        Profile.Interval("PrepareBudget::PrepareLootTasks");

        GenLog.Begin("PREPARE_TASKS");

        // Splits the item counts into task instances; it lowers each ItemBudget.count as it goes.
        var lootTasks = PrepareLootTasks(loots, loot, rand);

        GenLog.List("TASKS", DistinctCount(lootTasks, ti => ti.task.name));
        GenLog.End();

        Profile.Interval("PrepareBudget::PreparePropEntities");

        GenLog.Begin("PREPARE_ENTITIES");

        var lootableEntities = PrepareLootableEntities(lootTasks, loot, suitableTags.ToList(), budget, rand);

        // Sorts by the prop's place in the budget's own loot list. Props found only in the
        // target's list get IndexOf -1 and so come first; OrderBy is stable, so entries with equal
        // places keep their order.
        lootableEntities = lootableEntities.OrderBy(e => budget.AllProps.Loot.Props.IndexOf(e.Props)).ToList();

        GenLog.List("LOOTABLE", DistinctCount(lootableEntities, e => e.LogDesc));

        List<PropsEntity> utilityEntities = PrepareUtilityEntities(budget.AllProps.Utility.UtilitiesPerZone, rand);
        // Same ordering by position in UtilitiesPerZone; FindIndex gives -1 for a prop not listed
        // there, which puts it first.
        utilityEntities =   utilityEntities.OrderBy(e => budget.AllProps.Utility.UtilitiesPerZone.FindIndex(u => u.prop == e.Props)).ToList();

        if (isQuest == true) utilityEntities.ForEach((u) => u.SetQuest(true));

        GenLog.List("UTILITY", DistinctCount(utilityEntities, e => e.Props.name));

        if (targetConfig != null)
        {
            List<PropsEntity> ent = new List<PropsEntity>();
            if (targetConfig.AllProps != null  &&
                targetConfig.AllProps.Utility != null)
            {
                ent.AddRange(PrepareUtilityEntities(targetConfig.AllProps.Utility.UtilitiesPerZone, rand));
            }
            GenLog.List("QUEST_UTILITY", DistinctCount(ent, i => i.Props.name));
            // Every utility added here is a quest prop, so ReportAndClear raises a fatal log if
            // one is left unplaced.
            ent.ForEach((u) => u.SetQuest(true));
            utilityEntities.AddRange(ent);
        }

        GenLog.End();

        // Copied into a new list so adding the target's scenery leaves the budget's list
        // untouched.
        List<CommonProps> scenery = new List<CommonProps>(budget.AllProps.Scenery.Props);

        if (targetConfig != null &&
            targetConfig.AllProps != null &&
            targetConfig.AllProps.Scenery != null)
        {
            scenery.AddRange(targetConfig.AllProps.Scenery.Props);
        }

        Profile.Interval("PrepareBudget::PropsByTagAndType");

        // Only the tags passed in are used as keys; each entity lands under one of them, and an
        // entity with none is dropped with an error.
        PropsByTag lootableByTag = new PropsByTag(lootableEntities, utilityEntities, scenery, suitableTags, rand);
        
        Profile.IntervalEnd();
        GenLog.End();

        return lootableByTag;
    }

    /// <summary>
    /// Sets BuildingShape.maxLootPerTag. For each tag, the tag's lootable count is shared among
    /// buildings in proportion to their open rooms of that tag (with an entity, not full, not yet
    /// filled). InsertPropInRoom then refuses lootable props once a building holds its share. Tags
    /// without open rooms or without loot are skipped, leaving any earlier value untouched.
    /// </summary>
    private void PrepareBuildingsMaxLoot(ZoneShape zone, PropsByTag propsByTag, List<RoomTag> roomTags)
    {
        GenLog.Begin("PREPARE_BUILDINGS_MAX_LOOT");
        
        foreach (RoomTag tag in roomTags)
        {
            int roomCount = zone.buildings.SelectMany(b => b.AllRooms).Count(r => r.entity.IsFull == false
                                                                                          && r.isFilled == false
                                                                                          && r.tag == tag);

            if (roomCount == 0)
                continue;

            // A tag that no prop lists has no entry in PrepareBudget's result, and so no loot.
            int lootCount = propsByTag.Props.TryGetValue(tag, out var byType) ? byType.Lootable.Count : 0;

            if (lootCount == 0)
                continue;

            GenLog.Begin("Tag {0}: rooms: {1}, loot: {2}", tag.name, roomCount, lootCount);

            BuildingShape maxRoomCountBuilding = null;
            int maxRoomCount = -1;

            int sumBLoot = 0;
            foreach (BuildingShape b in zone.buildings)
            {
                int bRoomCount = b.AllRooms.Count(r => r.entity.IsFull == false
                                                            && r.isFilled == false
                                                            && r.tag == tag);
                if (bRoomCount == 0)
                    continue;

                // Rounds the proportional share half up. Example: loot 5 over 3 rooms gives a
                // building with 2 rooms floor(5*2/3+0.5) = 3 and one with 1 room floor(1.67+0.5) =
                // 2, summing to 5.
                int bLoot = (int) Mathf.Floor((float) lootCount * bRoomCount / roomCount + 0.5f);
                b.maxLootPerTag[tag] = bLoot;

                GenLog.Event("{0}: rooms: {1}, loot: {2}", b.tag.name, bRoomCount, bLoot);

                sumBLoot += bLoot;

                // The strict comparison keeps the first building with the largest room count when
                // there is a tie.
                if(maxRoomCount == -1 || maxRoomCount < bRoomCount)
                {
                    maxRoomCount = bRoomCount;
                    maxRoomCountBuilding = b;
                }
            }

            // Rounding can leave the sum short or over. Example: loot 4 over three buildings with
            // one room each gives 1 each, sum 3, so the remainder 1 goes to the building with most
            // rooms; a negative remainder is left as is.
            int saldo = lootCount - sumBLoot;

            if (saldo > 0)
            {
                maxRoomCountBuilding.maxLootPerTag[tag] += saldo;
                GenLog.Event("Saldo Building {0}: saldoLoot: {1} maxLootPerTag: {2}", maxRoomCountBuilding.tag.name, saldo, maxRoomCountBuilding.maxLootPerTag[tag]);
            }

            GenLog.End();
        }

        GenLog.End();
    }

    /// <summary>
    /// Runs one zone's props as a coroutine, yielding between phases so the loading screen can
    /// update; ThrowProps is yielded as a nested enumerator that itself yields after each room it
    /// fills.
    /// </summary>
    public System.Collections.IEnumerator GenerateZone(ArcticZoneConfig zconfig, ZoneShape zone)
    {
        // Lazy: the sequence is re-read each time it is enumerated, so it reflects the rooms as
        // they are at that moment.
        var actualTags = zone.buildings.SelectMany(b => b.rooms.Select(r => r.tag));

        // Suitable tags are the zone's configured tags plus those rooms already carry; the loot
        // caps below use only the tags rooms carry.
        PropsByTag propsByTagAndType = PrepareBudget(zconfig.Budget, zconfig.AllRoomTags.Concat(actualTags).Distinct(), zone);

        PrepareBuildingsMaxLoot(zone, propsByTagAndType, actualTags.Distinct().ToList());

        LoadingScreen.UpdateProgress(0f);
        yield return null;

        Profile.Interval("GenerateZone::ThrowProps");
        yield return ThrowProps(zone, propsByTagAndType, rand);

        LoadingScreen.UpdateProgress(0f);
        yield return null;

        Profile.Interval("GenerateZone::FillOtherRooms");
        // Works on buildings not marked full: their rooms still without an entity get a template,
        // then every room of them gets scenery, including rooms ThrowProps just filled.
        FillOtherRooms(zone, rand);
        
        LoadingScreen.UpdateProgress(0f);
        yield return null;

        Profile.IntervalEnd();
    }

    /// <summary>
    /// Sorts candidates by area and picks by hint: Min the smallest, Max the largest, Mid index
    /// Count/2 (of four rooms, the third smallest), Rnd any. A hint outside these leaves index 0.
    /// The list must be non-empty; every caller returns early on an empty one.
    /// </summary>
    private RoomShape ChooseRoomByHint(List<RoomShape> rooms, RoomTagRules.AreaHint hint, Random rand)
    {
        //Сортируем, чтобы брать первый\последний\средний\рандомный
        List<RoomShape> sortedRooms = rooms.OrderBy(x => x.Area).ToList();
        int retIndex = 0;

        switch (hint)
        {
            case RoomTagRules.AreaHint.Min:
                retIndex = 0;
                break;
            case RoomTagRules.AreaHint.Mid:
                retIndex = sortedRooms.Count / 2;
                break;
            case RoomTagRules.AreaHint.Max:
                retIndex = sortedRooms.Count - 1;
                break;
            case RoomTagRules.AreaHint.Rnd:
                retIndex = rand.Next(sortedRooms.Count);
                break;
        }

        return sortedRooms[retIndex];
    }
    /// <summary>
    /// Registers the shape through ShapeGenerator, copies the template's custom budget, prepares
    /// outside walls, then fills the street room. The custom budget is set first because the street
    /// room's door choice and outdoor lanterns read it.
    /// </summary>
    private BuildingEntity AddBuilding(ZoneShape zone, ShapeGenerator shapeGen, ArcticBudgetConfig budget, BuildingShape shape, BuildingTemplate    template, Random rand)
    {

        BuildingEntity building = shapeGen.AddBuilding(zone, shape, rand);

        if (template.UseCustomBudget)
            building.CustomBudget = template.CustomBudget;

        shapeGen.PrepareOutsideWalls(building.Shape, rand);

        FillStreetRoom(building, template.streetRoom, budget);

        return building;
    }

    /// <summary>
    /// Creates a building from the template and assigns room templates by its rules before any
    /// props exist. Each pass lets every rule fill at most one empty room that meets it; passes
    /// repeat until one fills nothing. This ends because each fill gives a room an entity, which
    /// removes it from later candidates. Rooms that no rule matches stay empty and are reported.
    /// </summary>
    public void PremarkupBuilding(
        ZoneShape zone,
        BuildingTemplate  template)
    {
        ObjectGenerator<BaseBuildingShapeTemplate> shape = template.shape.CreateObjectGenerator(rand, true);
        
        BuildingShape buildingShape = shape.GenerateItem().GetBuilding(rand);
        buildingShape.tag = template.tag;

        BuildingEntity building   = AddBuilding(zone, shapeGen, zone.config.Budget, buildingShape, template, rand);

        var allRooms = building.Shape.rooms;

        bool hasNotFilled = false;
        do
        {
            hasNotFilled = false;

            foreach (RoomTagRules rt in template.rooms)
            {
                List<RoomShape> filtered = allRooms.FindAll(r => r.entity == null && rt.IsMet(entity, building, r));
                if (filtered.Count == 0)
                    continue;

                RoomShape roomForFill = ChooseRoomByHint(filtered, rt.areaHint, rand);

                FillRoom(building, roomForFill, rt.template);

                hasNotFilled = true;
            }
        } while (hasNotFilled == true);

        GenLog.Begin("{0} : {1} {2}", template.name, template.tag.name, buildingShape.texture.name);
        foreach (var item in allRooms)
        {
            GenLog.Event("{0}", item.tag.name);
        }

        if(allRooms.Any(r => r.entity == null))
            GenLog.Warning("PremarkupBuilding: Not all rooms filled by rules");

        GenLog.End();

    }

    /// <summary>
    /// Builds one building from a template. With a budget, its props go only into this building's
    /// rooms by the template's rules. Unless isCommon is set, leftover rooms then get templates and
    /// scenery and the building is marked full, which keeps zone-level FillOtherRooms from touching
    /// it again. CreateRoomForTag sets isCommon so the building's other rooms stay open for later
    /// tags.
    /// </summary>
    public BuildingEntity GenerateBuilding(BuildingTemplate template, ArcticBudgetConfig budget, ZoneShape zone, bool isQuest = false, bool isCommon = false)
    {
        GenLog.Begin(template.name + "(isQuest:" + isQuest +"; isCommon:"+isCommon+")");

        ObjectGenerator<BaseBuildingShapeTemplate> shape = template.shape.CreateObjectGenerator(rand, true);
        
        BuildingShape buildingShape = shape.GenerateItem().GetBuilding(rand);
        buildingShape.tag = template.tag;

        BuildingEntity building   = AddBuilding(zone, shapeGen, budget, buildingShape, template, rand);

        if(budget != null)
        {
            Profile.Interval("GenerateBuilding::ThrowProps");
            // Tags come from the template's room rules plus its street room, so
            // template.streetRoom must be set whenever a budget is given.
            IEnumerable<RoomTag> allTags = template.rooms.Select(r => r.template.tag)
                    .Concat(Enumerable.Repeat(template.streetRoom.template.tag, 1));

            PropsByTag propsByTagAndType = PrepareBudget(budget, allTags, null, isQuest);
            ThrowProps(zone, template, budget, building.Shape, propsByTagAndType, rand);
        }

        if (isCommon == false)
        {
            Profile.Interval("GenerateBuilding::FillOtherRooms");
            FillOtherRooms(building.Shape, budget, rand);
            building.Shape.isFull = true;
            Profile.IntervalEnd();
        }

        GenLog.End();
        return building;
    }

    /// <summary>
    /// Does nothing without a street rule or template. FillRoom adds every room to building.Rooms;
    /// the street room is taken out again and kept in StreetRoom only, which is why the counts in
    /// InsertPropInRoom add StreetRoom separately.
    /// </summary>
    private void FillStreetRoom(BuildingEntity building, RoomTagRules rule, ArcticBudgetConfig budget)
    {
        if (rule == null || rule.template == null)
        {
            return;
        }

        RoomShape streetRoom = building.Shape.streetRoom;
        building.StreetRoom = FillRoom(building, streetRoom, rule.template, true, budget);
        building.Rooms.Remove(building.StreetRoom);

        streetRoom.tag = building.StreetRoom.Tag;
        building.StreetRoom.IsAvailable = true;
    }

    /// <summary>
    /// Passes the building's rooms with its street room appended.
    /// </summary>
    private void FillOtherRooms(BuildingShape buidling, ArcticBudgetConfig budget, Random rand)
    {
        FillOtherRooms(budget, buidling.zone, buidling.rooms.Concat(new[] { buidling.streetRoom }), rand);
    }

    /// <summary>
    /// Only buildings not marked full are used; the sequences are lazy and are enumerated again by
    /// each phase of the main overload.
    /// </summary>
    private void FillOtherRooms(ZoneShape zone, Random rand)
    {
        var list = zone.buildings.Where(building => !building.isFull);
        var rooms = list.SelectMany(building => building.rooms);
        var streetRooms = list.Select(building => building.streetRoom);

        FillOtherRooms(zone.config.Budget, zone, rooms.Concat(streetRooms), rand);
    }

    /// <summary>
    /// First gives every room without an entity a template, chosen at weighted random among the
    /// zone's common room rules it meets. Then, unless fillOnlyPropForLoot is set, it scatters
    /// scenery into every room in the list, including rooms that already had an entity.
    /// </summary>
    private void FillOtherRooms(
        ArcticBudgetConfig budget,
        ZoneShape zone,
        IEnumerable<RoomShape> rooms,
        System.Random rand)
        {
        GenLog.Begin("FILL_OTHER_ROOMS");

        GenLog.Begin("CHOOSE_RULES");
        foreach (var room in rooms)
        {
            if (room.entity != null)
                continue;
            var building = room.building.entity;
            
            RoomTagRules[] taggedTemplates = zone.config.buildings.common.rooms;
            RoomTagRules filteredRules =
                taggedTemplates
                .FindAll(rt => rt.IsMet(entity, building, room))
                .RandomChoiceProbability(rand);

            if(filteredRules == null)
            {
                GenLog.Warning("Impossible to choose RoomGeneratonRule for random room! First rule from RoomsTemplates used.");
                // Falling back to the first entry needs at least one common room rule.
                filteredRules = taggedTemplates[0];
            }

            FillRoom(building, room, filteredRules.template);
        }

        GenLog.End();

        if(config.generationSettings.fillOnlyPropForLoot == false)
        {
            foreach (RoomShape room in rooms)
            { 
                GenLog.Begin("{0} in {1}", room.tag.name, room.building.tag.name);
                FillRoomProps(budget, zone, room.entity, rand);
                GenLog.End();
            }
        }

        GenLog.End();
    }

    /// <summary>
    /// Only clears collider lists; the generators stay in roomGenerators.
    /// </summary>
    public void ClearInterriorGenerators()
    {
        foreach (InterriorGenerator generator in roomGenerators.Values)
        {
            generator.ClearAllColliderLists();
        }
    }

    /// <summary>
    /// Builds a text report of prop counts per room tag and over the whole zone, keyed by prop name
    /// and state name. Stateless props use an empty state and print without the bracketed part.
    /// Each room's entity is read, so every room passed must have one.
    /// </summary>
    private void PropsStatistics(ZoneShape zone, IEnumerable<RoomShape> allRooms)
    {
        System.Text.StringBuilder report = new System.Text.StringBuilder();

        report.AppendLine(zone.config.name);
        report.AppendLine("Buildings: " + zone.buildings.Count);
        report.AppendLine("Rooms: " + allRooms.Count());

        Dictionary<RoomTag, List<RoomEntity>> roomsByTag = new Dictionary<RoomTag, List<RoomEntity>>();

        foreach (RoomShape r in allRooms)
        {
            List<RoomEntity> list;
            if (!roomsByTag.TryGetValue(r.tag, out list))
            {
                list = new List<RoomEntity>();
                roomsByTag[r.tag] = list;
            }
            list.Add(r.entity);
        }

        Dictionary<KeyValuePair<string, string>, int> overallProps = new Dictionary<KeyValuePair<string, string>, int>(); //propName, state, count

        foreach (var roomsByTagKvp in roomsByTag)
        {
            report.AppendLine(string.Format("\t{0}: {1}", roomsByTagKvp.Key.name, roomsByTagKvp.Value.Count));

            Dictionary<KeyValuePair<string, string>, int> propsOnTag = new Dictionary<KeyValuePair<string, string>, int>(); //propName, state, count

            foreach (RoomEntity room in roomsByTagKvp.Value)
            {
                foreach (PropsEntity prop in room.Props)
                {
                    KeyValuePair<string, string> keyVal;
                    if (prop is StatePropEntity)
                    {
                        StatePropEntity spe = prop as StatePropEntity;
                        keyVal = new KeyValuePair<string, string>(prop.Props.name, spe.CurrentState.Name);
                    }
                    else
                    {
                        keyVal = new KeyValuePair<string, string>(prop.Props.name, string.Empty);
                    }

                    if (propsOnTag.ContainsKey(keyVal))
                        propsOnTag[keyVal]++;
                    else
                        propsOnTag[keyVal] = 1;

                    if (overallProps.ContainsKey(keyVal))
                        overallProps[keyVal]++;
                    else
                        overallProps[keyVal] = 1;
                }
            }

            foreach (KeyValuePair<KeyValuePair<string, string>, int> propOnTag in propsOnTag)
            {
                string name = propOnTag.Key.Key;
                string state = propOnTag.Key.Value != string.Empty ? string.Format(" ({0})", propOnTag.Key.Value) : string.Empty;
                int count = propOnTag.Value;

                report.AppendLine(string.Format("\t\t{0}{1}: {2}", name, state, count));
            }
        }

        report.AppendLine("OverallProps:");
        foreach (KeyValuePair<KeyValuePair<string, string>, int> overallProp in overallProps)
        {
            string name = overallProp.Key.Key;
            string state = overallProp.Key.Value != string.Empty ? string.Format(" ({0})", overallProp.Key.Value) : string.Empty;
            int count = overallProp.Value;

            report.AppendLine(string.Format("\t{0}{1}: {2}", name, state, count));
        }

        report.AppendLine(zone.config.name);

        LogModule<LogModuleConfigs.Global>.i(report.ToString());
    }

    /// <summary>
    /// Returns a room that can hold props of this rule's template. That is the street room when its
    /// entity uses the same template and is neither full nor filled; otherwise a new empty room
    /// that meets the rule, chosen by area hint, tagged and filled. Returns null when there is no
    /// rule or no such room. The street room must already have an entity.
    /// </summary>
    private RoomEntity CreateRoomForTagInBuilding(BuildingShape building, RoomTagRules rule, Random rnd, ArcticBudgetConfig budget = null)
    {
        if (rule == null)
        {
            GenLog.Warning("Can't find rule for tag.");
            return null;
        }

        if (building.streetRoom.entity.rule == rule.template
            && building.streetRoom.entity.IsFull == false
            && building.streetRoom.isFilled == false)
        {
            return building.streetRoom.entity;
        }

        List<RoomShape> filtered = building.rooms.FindAll(r => r.entity == null && rule.IsMet(entity, building.entity, r));
        if (filtered.Count == 0)
            return null;

        RoomShape roomForFill = ChooseRoomByHint(filtered, rule.areaHint, rnd);
        roomForFill.tag = rule.template.tag;

        return FillRoom(building.entity, roomForFill, rule.template, false, budget);
    }

    /// <summary>
    /// Looks for an existing room of the tag that has an entity, has space left and is not yet
    /// filled by FillRoomByPropsByTag. Ordinary rooms are checked before the street room, and the
    /// first match wins.
    /// </summary>
    private RoomEntity FindRoomForTagInBuilding(BuildingShape building, RoomTag tag)
    {
        Func<RoomShape, bool> TagFilter = (RoomShape room) => room.tag == tag
                                                           && room.entity != null
                                                           && room.isFilled == false
                                                           && room.entity.IsFull == false;
        
        foreach (RoomShape room in building.rooms)
        {
            if (TagFilter(room))
            {
                return room.entity;
            }
        }

        if(TagFilter(building.streetRoom))
        {
            return building.streetRoom.entity;
        }

        return null;
    }

    /// <summary>
    /// Finds a room for a tag in three stages, each tried only if the one before found nothing. It
    /// reuses an open room of that tag in any building, then creates a new room from the common
    /// rule in any building, then generates a new common building and creates the room there.
    /// </summary>
    private RoomEntity CreateRoomForTag(ZoneShape zone, RoomTag tag, Random rnd)
    {
        int bCount = zone.buildings.Count;
        // Buildings are scanned from a random start and wrap around. Example: 4 buildings and
        // shift 2 give the order 2, 3, 0, 1. The shift draws on the field rand, not on rnd.
        int bShift = rand.Next(bCount);

        for (int bIndex = 0; bIndex < bCount; ++bIndex)
        {
            BuildingShape building = zone.buildings[(bIndex + bShift) % bCount];

            var room = FindRoomForTagInBuilding(building, tag);
            if (room != null)
            {
                GenLog.Event("Found existent empty room for tag {0}", tag.name);
                return room;
            }
        }

        var rule = zone.config.buildings.common.FindRule(tag);

        if (rule == null)
        {
            GenLog.Warning("Can't find rule for tag {0}", tag.name);
            return null;
        }

        for (int bIndex = 0; bIndex < bCount; ++bIndex)
        {
            BuildingShape building = zone.buildings[(bIndex + bShift) % bCount];

            var room = CreateRoomForTagInBuilding(building, rule, rnd);
            if (room != null)
            {
                GenLog.Event("Created new room for tag {0} in {1}", tag.name, building.tag.name);
                return room;
            }
        }

        // The new building gets the zone's commonBudget, and isCommon keeps its other rooms open
        // for later tags.
        BuildingEntity building2 = GenerateBuilding(zone.config.buildings.common, zone.config.buildings.commonBudget, zone, false, true);
        if(building2.Shape.rooms.Count == 0)
        {
            GenLog.Warning("Generated building contains no rooms!");
            return null;
        }

        var room2 = CreateRoomForTagInBuilding(building2.Shape, rule, rnd);
        if(room2 != null)
        {
            GenLog.Event("Created new building {0} for room with tag {1}", building2.Shape.tag.name, tag.name);
            return room2;
        }

        GenLog.Warning("Impossible to create room for requested tag: {0}!", rule.template.tag.name);
        return null;
    }

    /// <summary>
    /// Checks run in order: the building's lootable cap for the room's tag, the prop's per-building
    /// and per-zone limits, the room's count for this prop, the prop's own restrictions, and the
    /// interior generator's placement. The first failure returns false with nothing added. On
    /// success the entity is added to the room with amount.
    /// </summary>
    private bool InsertPropInRoom(ZoneShape zone, PropsEntity propEntity, RoomEntity room, int amount, PropsEntity nearly)
    {
        // Throws KeyNotFoundException if the room did not come through FillRoom.
        InterriorGenerator generator = roomGenerators[room.Shape];

        // A lootable prop counts all lootable entities across the building's rooms of the same
        // tag, street room included.
        if (propEntity.type == PropsType.Lootable && room.Building.Shape.maxLootPerTag.ContainsKey(room.Shape.tag))
        {
            var findedRooms = room.Building.Rooms.Concat(Enumerable.Repeat(room.Building.StreetRoom, 1))
                                                 .Where(r => r.Shape.tag == room.Shape.tag);

            int count = findedRooms.Sum(r => r.Props.Count(prop => prop.type == PropsType.Lootable));

            // A share of zero still lets one lootable prop in. Example: maxLootPerTag 0 gives a
            // cap of 1, while a share of 3 stops the fourth.
            int maxLootCount = Math.Max(room.Building.Shape.maxLootPerTag[room.Shape.tag], 1);
            if (count >= maxLootCount)
            {
                GenLog.Event("class ATTEMPT_FAILED for '{0}': LimitOfLootPerBuilding({1}) reached.", propEntity.LogDesc, maxLootCount);
                return false;
            }
        }

        if (propEntity.Props.MaxInBuilding == true)
        {
            var findedRooms = room.Building.Rooms.Concat(Enumerable.Repeat(room.Building.StreetRoom, 1));
            // Counts instances by props object across every room of the building, street room
            // included.
            int count = findedRooms.Sum(r => r.Props.Count(prop => prop.Props == propEntity.Props));

            if (count >= propEntity.Props.LimitPerBuilding)
            {
                GenLog.Event("class ATTEMPT_FAILED for '{0}': LimitPerBuilding({1}) reached.", propEntity.LogDesc, propEntity.Props.LimitPerBuilding);
                return false;
            }
        }

        if (propEntity.Props.MaxInZone == true)
        {
            // This counts every placed instance of the prop in the zone, in both rooms and street
            // rooms. Rooms not filled yet have no entity, and so no props.
            var findedRooms = zone.buildings.SelectMany(b => b.rooms).Where(r => r.entity != null).Select(r => r.entity)
                                            .Concat(zone.buildings.Select(b => b.streetRoom.entity));
            int count = findedRooms.Sum(r => r.Props.Count(prop => prop.Props == propEntity.Props));

            if (count >= propEntity.Props.LimitPerZone)
            {
                GenLog.Event("class ATTEMPT_FAILED for '{0}': LimitPerZone({1}) reached.", propEntity.LogDesc, propEntity.Props.LimitPerZone);
                return false;
            }
        }

        // amount is the room's target count for this prop.
        if (!room.Props.CanAdd(propEntity.Props, amount))
        {
            GenLog.Event("class ATTEMPT_FAILED for '{0}': target count per room({1}) reached.", propEntity.LogDesc, amount);
            return false;
        }

        if (propEntity.Props.IsMetRestrictions(room.Shape) == false)
        {
            return false;
        }

        // nearly is passed on to placement; every call in this class gives null.
        if (!generator.Insert(propEntity, nearly))
        {
            return false;
        }

        room.Props.Add(propEntity, amount);

        if( !(propEntity is StatePropEntity) )
            GenLog.Event("def   INSERTED '{0}'", propEntity.LogDesc);
        else
            GenLog.Event("def   INSERTED '{0}' in state {1}", (propEntity as StatePropEntity).LogDesc, (propEntity as StatePropEntity).CurrentState.Name);

        return true;
    }

    /// <summary>
    /// Gives a room a common template of the given tag, picked at weighted random among the rules
    /// the room meets. When rules for the tag exist but none is met, it returns null and leaves the
    /// room as is. When the tag has no rule at all, it uses the first common rule; FillRoom then
    /// sets the room's tag from that template, overwriting the tag set just before. The profiling
    /// interval is closed before each return.
    /// </summary>
    private RoomEntity TryCreateRoom(BuildingEntity building, RoomShape room, RoomTag tag, Random rnd)
    {
        Profile.Interval("TryCreateRoom");


        RoomTagRules[] taggedTemplates = building.Shape.zone.config.buildings.common.rooms;

        RoomTagRules[] filteredRules = 
            taggedTemplates.FindAll(rt => rt.template.tag == tag);

        RoomTagRules rtrule =
            filteredRules.FindAll(rt => rt.IsMet(entity, building, room))
							.RandomChoiceProbability(rnd);

        if (rtrule == null)
        {
            if (filteredRules.Length == 0)
            {
                GenLog.Warning("Room Template {0} not found, using configuration from {1} instead.", tag.name, taggedTemplates[0].template.tag.name);
                rtrule = taggedTemplates[0];
            }
            else
            {
                Profile.IntervalEnd();
                return null;
            }
        }

        room.tag = tag;

        Profile.IntervalEnd();
        return FillRoom(building, room, rtrule.template);
    }


    /// <summary>
    /// Creates the RoomEntity for a template and links it to the shape both ways; from here on the
    /// room has an entity, which the room searches treat as taken. The shape's tag becomes the
    /// template's tag. The room joins building.Rooms and gets its interior generator, using the
    /// given budget or else the zone's.
    /// </summary>
    private RoomEntity FillRoom(BuildingEntity building, RoomShape room, RoomTagTemplate rule, bool streetRoom = false, ArcticBudgetConfig budget = null)
    {
        RoomEntity room2 = new RoomEntity(rule);
        room.entity = room2;
        room2.Building = building;
        room2.Tag = rule.tag;
        room2.BaseTemperature = rule.Temperature;
        room2.BaseFreezingSpeed = rule.BaseFreezingSpeed;
        room2.BaseHeatingSpeed = rule.BaseHeatingSpeed;
        room2.Shape = room;
        room2.Shape.tag = room2.Tag;
        // Each room gets its own appliers built from the template's enter and exit effects.
        room2.Effects = new EffectContainer
        {
            enter = new EffectApplier(rule.Effects.Enter),
            exit = new EffectApplier(rule.Effects.Exit),
            container = rule.Effects
        };

        if (rule.UseCustomBudget)
            room2.CustomBudget = rule.CustomBudget;

        building.Rooms.Add(room2);

        ZoneShape zone = room2.Shape.building.zone;
        PrepareInterriorGenerator(room2, zone, budget ?? zone.config.Budget, streetRoom);

        return room2;
    }

    /// <summary>
    /// Creates the room's interior generator, then reserves space and adds fixtures in order: door
    /// areas, door entities, window areas, then windows and lanterns, and finally lantern
    /// colliders. Door and window areas come first so later placement works around them. A street
    /// room uses the building's outside doors and the windows of all its rooms, and gets outdoor
    /// lanterns instead of windows and wall lanterns.
    /// </summary>
    private void PrepareInterriorGenerator(RoomEntity room, ZoneShape zone, ArcticBudgetConfig budget, bool streetRoom)
    {
        // Seeded from the PMRandom, so each room's generator has its own sequence.
        InterriorGenerator generator = new InterriorGenerator(room, config, budget, this.random.GetNextUniformInt(), streetRoom);
        roomGenerators.Add(room.Shape, generator);
        
        FillDoorRect(budget, zone, generator, room, !streetRoom ? null : room.Building.Shape.OutsideDoorShapes);
        FillDoors(budget, zone, generator, room);

        FillWindowRect(zone, generator, room, !streetRoom ? null : room.Building.Shape.rooms.SelectMany(r => r.Windows) );

        if (budget != null)
        {
            if (streetRoom)
                FillLantersOutdoor(budget, room);
            else
            {
                FillWindows(budget, zone, generator, room);
                FillLanterns(budget, zone, room, generator);
            }

            generator.CreateLanternColliders();
        }
    }

    /// <summary>
    /// Reserves collider space for each door, including doors whose entity belongs to the
    /// neighbouring room. A door with no assigned prop gets one from GetDoor with forCollider set,
    /// which skips its log; the state it returns is not used here.
    /// </summary>
    private void FillDoorRect(ArcticBudgetConfig budget, ZoneShape zone, InterriorGenerator generator, RoomEntity room, List<DoorShape> doorShapes = null)
    {
        List<DoorShape> doors = doorShapes ?? zone.doors.GetDoorsForRoom(room.Shape);

        foreach (DoorShape door in doors)
        {
            DoorProps props = door.prop;

            if (props == null)
            {
                RoomShape other = null;
                if (door.roomB != null)
                    other = room.Building.Shape.rooms.Find(x => x == door.roomB);

                string _overrideState;
                props = GetDoor(budget, room.Shape, other, out _overrideState, true);
            }

            generator.InsertPropColliders(props, door.position, door.angle);
        }
    }

    /// <summary>
    /// Creates door entities once per door: doors that already have an entity, or whose roomA is
    /// another room, are skipped, so a door between two rooms belongs to its roomA. The prop is
    /// always chosen by GetDoor, and a returned override state replaces the entity's state.
    /// </summary>
    public void FillDoors(ArcticBudgetConfig budget, ZoneShape zone, InterriorGenerator generator, RoomEntity room)
    {
        List<DoorShape> doors = zone.doors.GetDoorsForRoom(room.Shape);

        foreach (DoorShape door in doors)
        {
            if (door.entity != null) continue;

            if(door.roomA != room.Shape) continue;

            DoorProps props = null;
            string overrideState = string.Empty;

            if (props == null)
            {
                RoomShape other = null;

                if (door.roomB != null)
                    other = room.Building.Shape.rooms.Find(x => x == door.roomB);

                props = GetDoor(budget, room.Shape, other, out overrideState, false);
            }

            DoorEntity ent = (DoorEntity)props.CreateEntity(this.random.UniformRandom);
            if (overrideState != string.Empty)
                ent.SetState(overrideState, true);

            ent.room = room;
            ent.Position = door.position;
            ent.Anchor = door.anchor;
            ent.Angle = door.angle;
            ent.Shape = door;

            room.Props.Add(ent);

            // Marking the shape keeps the other room's call from making a second entity for the
            // same door.
            door.entity = ent;
        }
    }

    private void FillWindowRect(ZoneShape zone, InterriorGenerator generator, RoomEntity room, IEnumerable<WallObjectShape> windowShapes = null)
    {
        var windows = windowShapes ?? room.Shape.Windows;
        foreach (var window in windows)
        {
            AddWindowRect(generator, window);
        }
    }

    /// <summary>
    /// Reserves a rect in front of a window, sized from aroundDoorRect with width and height
    /// swapped by wall orientation, centred half a cell off the window's grid position. Example:
    /// aroundDoorRect (3, 1) gives a 3 by 1 rect on a wall whose angle is not a multiple of 180 and
    /// 1 by 3 otherwise; the centre moves by (0.5, 0) or (0, 0.5). The local config hides the class
    /// field.
    /// </summary>
    private Rect AddWindowRect(InterriorGenerator generator, WallObjectShape window)
    {
        var config = B.worldGeneration.ArcticBaseConfig.generationSettings;
        bool rotated = GridShape.GridAnchorToAngle(window.anchor) % 180 != 0;
        var x = config.aroundDoorRect.x;
        var y = config.aroundDoorRect.y;

        Rect rect = new Rect(
            Vector2.zero,
            new Vector2(rotated ? x : y, rotated ? y : x));


        Vector2 position = window.position + (rotated ? Vector2.right : Vector2.up) / 2f;
        rect.center = position;

        generator.AddRect(rect, "Window");

        return rect;
    }

    /// <summary>
    /// Adds each window's reserved rect, then a window entity at its centre from the first window
    /// prop the room meets. The building's custom window list replaces the budget's when it has
    /// entries; a window with no matching prop keeps only the rect.
    /// </summary>
    private void FillWindows(ArcticBudgetConfig budget, ZoneShape zone, InterriorGenerator generator, RoomEntity room)
    {
        List<WallObjectShape> windows = room.Shape.Windows;

        foreach (WallObjectShape window in windows)
        {
            Rect rect = AddWindowRect(generator, window);

            WindowProps props;
            if (room.Building.CustomBudget != null && room.Building.CustomBudget.Windows.Count > 0)
                props = room.Building.CustomBudget.Windows.Find(pr => pr.IsMet(room.Shape));
            else
                props = budget.AllProps.DoorsAndWindows.Windows.Find(pr => pr.IsMet(room.Shape));

            if (props != null)
            {
                PropsEntity ent = props.CreateEntity(this.random.UniformRandom);
                ent.room = room;

                ent.Position = rect.center;
                ent.Anchor = window.anchor;
                ent.Angle = GridShape.GridAnchorToAngle(window.anchor);

                room.Props.Add(ent);
            }
        }
    }


    /// <summary>
    /// Picks one lantern type for all of the building's outdoor lantern spots. It takes the
    /// building's custom list if that has entries, else the budget's, keeps those the room meets
    /// and places the choice at every spot. Positions are shifted half a cell off the wall line as
    /// for windows, and no collider check is made.
    /// </summary>
    private void FillLantersOutdoor(ArcticBudgetConfig budget, RoomEntity room)
    {
        if (room == null)
            return;

        List<WallObjectShape> lanterns = room.Building.Shape.LanternsOutdoor;

        List<LanternProps> listProps;

        if (room.Building.CustomBudget !=null && room.Building.CustomBudget.Lanterns.Count > 0)
            listProps = room.Building.CustomBudget.Lanterns;
        else
            listProps = budget.AllProps.Lanterns.Props;

        List<LanternProps> pr = listProps.FindAll(x => x.IsMet(room.Shape));
        LanternProps lantProps = CollectionExtensions.RandomChoice(pr, rand);

        foreach (WallObjectShape lantern in lanterns)
        {
            bool rotated = GridShape.GridAnchorToAngle(lantern.anchor) % 180 != 0;
            Vector2 position = lantern.position + (rotated ? Vector2.right : Vector2.up) / 2;

            if (lantProps != null)
            {
                PropsEntity ent = lantProps.CreateEntity(this.random.UniformRandom);
                ent.room = room;
                ent.Position = position;
                ent.Anchor = lantern.anchor;
                ent.Angle = GridShape.GridAnchorToAngle(lantern.anchor);

                room.Props.Add(ent);
            }
        }
    }

    /// <summary>
    /// Places wall lanterns in a room. It walks every cell of each border line and picks a spot
    /// with lanternProbability, as long as no earlier spot lies nearer than the distance setting; a
    /// room's custom budget replaces both values. It then chooses one lantern type for the room and
    /// places it at the chosen spots, adding only those whose collider is valid.
    /// </summary>
    private void FillLanterns(ArcticBudgetConfig budget, ZoneShape zone, RoomEntity room, InterriorGenerator generator)
    {
        List<WallObjectShape> lanternsLocation = new List<WallObjectShape>();

        float lanternProbability = config.generationSettings.lanternProbability;
        float distance = config.generationSettings.distanceBetweenLanterns;

        if (room.CustomBudget != null)
        {
            lanternProbability = room.CustomBudget.LanternProbability;
            distance = room.CustomBudget.DistanceBetweenLanterns;
        }

        List<RoomShape> rooms = room.Shape.building.rooms;

        // Estimates the lights in the building: rooms with lights add their count, and rooms still
        // at zero count as MaxLightInRoom each. Example: lights 2, 0, 0 with MaxLightInRoom 4 give
        // 2 + 2 * 4 = 10, which is compared with MaxLightInBuilding.
        int lightInbuilding = rooms.Sum(r => r.lights) + rooms.Count(r => r.lights == 0) * B.worldGeneration.Light.MaxLightInRoom;
        bool lightLimitReached = lightInbuilding > B.worldGeneration.Light.MaxLightInBuilding;
        
        foreach (GridLine line in room.Shape.border.GetGridLines())
        {

            int lineLength = line.Length;
            Vector2Int shift = line.IsGridLineX ? new Vector2Int(0, 1) : new Vector2Int(1, 0);

            for (int i = 0; i < lineLength; ++i)
            {
                Vector2Int gridPosition = line.Min + shift * i;

                if ((rand.NextFloat() < lanternProbability) && 
                    (lanternsLocation.Any(lantern => Vector2.Distance(lantern.position, gridPosition) < distance) == false))
                {
                    lanternsLocation.Add(new WallObjectShape{position = gridPosition, anchor = line.anchor});

                    // The count covers spots from all lines, and the break ends only the current
                    // line's scan.
                    if (lanternsLocation.Count >= B.worldGeneration.Light.MaxLightPerWall)
                    {
                        break;
                    }
                }
            }
        }

        int distinctLightLimit = B.worldGeneration.Light.MaxLightTypesInBuilding;

        List<PropsEntity> allPropEntsInBuilding = room.Building.Rooms.SelectMany(x => x.Props).ToList();
        List<PropsEntity> allLightPropEntsInBuilding = allPropEntsInBuilding.FindAll(x => x.Props is LanternProps);
        List<PropsEntity> distinctLanterns = allLightPropEntsInBuilding.Distinct(new LanternComparer()).ToList();

        int lightBudgetCount = distinctLanterns.Count();

        LanternProps chosenLantern;

        // Type choice: reuse a lantern type already in this room. Otherwise, once the building
        // holds as many distinct lantern types as MaxLightTypesInBuilding allows, reuse the first
        // lantern found in the building. Otherwise pick at random from the room's custom list or
        // the budget's, filtered by the room. Example: with a limit of 2 and types A and B
        // present, a new room takes whichever is found first.
        PropsEntity anyInBuild = room.Props.Find(pr => pr.Props is LanternProps);
        if (anyInBuild != null)
        {
            chosenLantern = (LanternProps)anyInBuild.Props;
        }else if (lightBudgetCount >= distinctLightLimit)
        {
            List<PropsEntity> needType = room.Building.Rooms.SelectMany(x => x.Props).FindAll(pr => pr.Props is LanternProps).ToList();
            chosenLantern = (LanternProps)needType[0].Props;

        }
        else
        {
            List<LanternProps> listProps;

            if (room.CustomBudget != null && room.CustomBudget.Lanterns.Count > 0)
                listProps = room.CustomBudget.Lanterns;
            else
                listProps = budget.AllProps.Lanterns.Props;

            List<LanternProps> availableProps = listProps.FindAll(pr => pr.IsMet(room.Shape));
            chosenLantern = CollectionExtensions.RandomChoice(availableProps, rand);
            
        }

        foreach (WallObjectShape lantern in lanternsLocation)
        {
            bool rotated = GridShape.GridAnchorToAngle(lantern.anchor) % 180 != 0;
            Vector2 position = lantern.position + (rotated ? Vector2.right : Vector2.up) / 2;
            
            if (chosenLantern != null)
            {
                PropsEntity ent = chosenLantern.CreateEntity(this.random.UniformRandom);
                ent.room = room;
                ent.Position = position;
                ent.Anchor = lantern.anchor;
                ent.Angle = GridShape.GridAnchorToAngle(lantern.anchor);

                // A lantern that fails the collider check is not added, but still counts toward
                // room.Shape.lights below.
                if (generator.IsColliderValid(ent))
                {
                    room.Props.Add(ent);
                }

                room.Shape.lights++;

                // Stops at the room's light cap; if the building estimate was already over its
                // cap, only the first spot is handled.
                if (room.Shape.lights >= B.worldGeneration.Light.MaxLightInRoom || lightLimitReached)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Chooses a door prop. With no connected room it is an outside door: the first door in the
    /// building's custom list that the room meets, with no override state, or else the first
    /// matching outside door from the budget plus an override state for it. Between two rooms each
    /// side picks its highest-priority door among those it meets, and the higher priority wins.
    /// </summary>
    private DoorProps GetDoor(ArcticBudgetConfig budget, RoomShape room, RoomShape connected, out string overrideState, bool forCollider)
    {
        string roomName = (room != null) ? (room.tag != null ? room.tag.name : "null") : "null";
        string connectedName = (connected != null) ? (connected.tag != null ? connected.tag.name : "null") : "null";

        if (connected == null)
        {
            // room must be non-null on this path, since its building's custom budget is read.
            Balance.BuildingTemplateBudget bBudget = room.building.entity.CustomBudget;

            if ((bBudget != null) && (bBudget.Doors.Count > 0))
            {
                overrideState = string.Empty;
                return bBudget.Doors.Find(pr => pr.IsMet(room));
            }
            else
            {
                DoorProps r = budget.AllProps.DoorsAndWindows.OutsideDoors.Find(pr => pr.IsMet(room));
                overrideState = budget.AllProps.DoorsAndWindows.OverrideStateFor(r, rand);

                if (!forCollider && B.WG.Editor.logDoorPriority)
                    LogModule<LogModuleConfigs.Global>.i("GetDoor from {0} to {1} Outside is {2}", roomName, connectedName, r.name);
                return r;
            }
        }
        else
        {
            // Each side uses its custom door list only when its room already has an entity whose
            // custom budget lists doors; otherwise it uses the budget's inside doors.
            bool useCustomBudget1 = (room.entity != null) && (room.entity.CustomBudget != null) && (room.entity.CustomBudget.Doors.Count > 0);
            List<DoorProps> propsForRoom = !useCustomBudget1 ? budget.AllProps.DoorsAndWindows.InsideDoors : room.entity.CustomBudget.Doors;

            List<DoorProps> availablePropsForRoom = propsForRoom.FindAll(pr => pr.IsMet(room));

            DoorProps chosenDoorProps1 = null;
            if(availablePropsForRoom.Count > 0)
                chosenDoorProps1 = availablePropsForRoom.FindMax(prop => prop.priority);

            bool useCustomBudget2 = (connected.entity != null) && (connected.entity.CustomBudget != null) && (connected.entity.CustomBudget.Doors.Count > 0);
            List<DoorProps> propsForConnectedRoom = !useCustomBudget2 ? budget.AllProps.DoorsAndWindows.InsideDoors : connected.entity.CustomBudget.Doors;

            List<DoorProps> availablePropsForConnectedRoom = propsForConnectedRoom.FindAll(pr => pr.IsMet(connected));

            DoorProps chosenDoorProps2 = null;
            if(availablePropsForConnectedRoom.Count > 0)
                chosenDoorProps2 = availablePropsForConnectedRoom.FindMax(prop => prop.priority);

            // && binds tighter than ||, so the room's own choice is used when it has strictly
            // higher priority or when the connected side found none; equal priorities go to the
            // connected room. Example: priorities 3 and 3 pick the connected room's door, while 4
            // and 3 pick the room's.
            if (chosenDoorProps1 != null && chosenDoorProps2 != null && chosenDoorProps1.priority > chosenDoorProps2.priority || chosenDoorProps2 == null)
            {
                // The override state is left empty when the room uses its custom door list.
                overrideState = !useCustomBudget1 ? budget.AllProps.DoorsAndWindows.OverrideStateFor(chosenDoorProps1, rand) : string.Empty;

                if (!forCollider && B.WG.Editor.logDoorPriority)
                    LogModule<LogModuleConfigs.Global>.i("GetDoor from {0}({3}:{4}) to {1}({5}:{6}) choosen is {2}", roomName, connectedName, chosenDoorProps1.name, chosenDoorProps1.name, chosenDoorProps1.priority, (chosenDoorProps2 != null) ? chosenDoorProps2.name : "null", (chosenDoorProps2 != null) ? chosenDoorProps2.priority : -1);
                return chosenDoorProps1;
            }
            else
            {
                overrideState = !useCustomBudget1 ? budget.AllProps.DoorsAndWindows.OverrideStateFor(chosenDoorProps2, rand) : string.Empty;

                if (!forCollider && B.WG.Editor.logDoorPriority)
                    LogModule<LogModuleConfigs.Global>.i("GetDoor from {0}({3}:{4}) to {1}({5}:{6}) choosen is {2}", roomName, connectedName, chosenDoorProps2.name, (chosenDoorProps1 != null) ? chosenDoorProps1.name : "null", (chosenDoorProps1 != null) ? chosenDoorProps1.priority : -1, chosenDoorProps2.name, chosenDoorProps2.priority);
                return chosenDoorProps2;
            }
        }
    }

    /// <summary>
    /// Picks the characters to spawn. Coming from the main menu outside tests, or from character
    /// selection, it uses the tutorial heroes or the elected list; otherwise the config's
    /// characters. A non-empty list becomes new squad entities, and an empty one falls back to the
    /// squad's existing characters. Each is instantiated from its prefab, and the elected list is
    /// cleared at the end, so a later call no longer finds it.
    /// </summary>
    public void CreateCharacters()
    {
        IEnumerable<CharacterDescription> localcharacters;

        if( ( !GameTest.IsTest && MainMenuScene.FromMainMenuScene) || SceneCharactersSelection.FromSceneCharactersSelection)
        {
            localcharacters = (MainMenuScene.TutorialSelected) ?
                                    this.config.Tutorial.Heroes :
                                    SceneCharactersSelection.electedCharacters;

            if( localcharacters.Any() == false &&
                entity.squad.Characters.Any() == false)
            {
                LogModule<LogModuleConfigs.Global>.e("No characters is selected! TutorialSelected:{0}", MainMenuScene.TutorialSelected);
            }
        }
        else
        {
            localcharacters = config.characters.Characters;

            if(localcharacters.Any() == false &&
                entity.squad.Characters.Any() == false)
            {
                LogModule<LogModuleConfigs.Global>.e("No characters is selected! The characters taken from ArcticBaseConfig");
            }
        }

        IEnumerable<CharacterEntity> allCharList;

        if(localcharacters.Any())
        {
            List<CharacterEntity>     localChars  = new List<CharacterEntity>();

            foreach (CharacterDescription character in localcharacters)
            {
                // The list built so far is passed in so each new character avoids the start
                // positions of earlier ones.
                localChars.Add(this.CreateCharacter(character, localChars));
            }

            allCharList = localChars.AsEnumerable();
        }
        else
        {
            allCharList = entity.squad.Characters.AsEnumerable();
        }

        foreach (CharacterEntity entity2 in allCharList)
        {
            Character ch = GameObject.Instantiate(entity2.Description.Prefab.asset);
            // The second argument is true only for non-NPC characters not in the squad; characters
            // created above are always in the squad.
            ch.Init(entity2, !(ch is NPC || entity2.IsInSquad));
        }

        if(allCharList.Any() == false)
        {
            LogModule<LogModuleConfigs.Global>.e("No characters was created!");
        }

        SceneCharactersSelection.electedCharacters.Clear();
    }

    /// <summary>
    /// Places a character at a start position from the selector (the tutorial's when the tutorial
    /// is selected) over the rooms of the first zone, offset by two agent radii at a random angle.
    /// It retries while the spot lies within two radii of an earlier character, up to 21 positions
    /// in all, and keeps the last one even if it still overlaps. The angle is drawn once, so only
    /// the selector varies between tries.
    /// </summary>
    private CharacterEntity CreateCharacter(CharacterDescription character, List<CharacterEntity> otherCharacters)
    {
        Vector3 position;

        var prefab   = character.Prefab.asset;
        var agent    = prefab.GetComponent<NavMeshAgent>();
        var offset   = rand.NextFloat() * 2 * Mathf.PI;
        var shift    = new Vector3(Mathf.Cos(offset), 0, Mathf.Sin(offset)) * (agent.radius * 2);

        IPositionSelector sel = !MainMenuScene.TutorialSelected ? this.config.startPosition : this.config.Tutorial.StartPosition;
        int tryCount = 20;
        do
        {
            position = sel.GetPosition(rand, entity.shape.zones[0].Rooms.Select(r => r.entity)) + shift;
        }
        while(tryCount-- > 0 && otherCharacters.Any(c => (c.StartPos - position).magnitude < agent.radius * 2));

        CharacterEntity item = new CharacterEntity(character, position, Vector3.zero, this.entity);
        item.IsInSquad = true;

        return item;
    }

    /// <summary>
    /// Turns item budgets into task instances that each hand over part of an item's count. For each
    /// item it picks at random among the item's tasks that some loot prop can perform, draws an
    /// amount from the task's range, caps it at what remains and subtracts it, until nothing
    /// remains. Example: count 7 with draws 4 and 4 gives tasks of 4 and 3. If no prop can perform
    /// any task, it logs (fatal for quests) and leaves the rest of the count.
    /// </summary>
    private List<TaskInstance> PrepareLootTasks(
        List<ItemBudget> loots,
        List<CommonProps> props,
        System.Random rand)
    {
        List<TaskInstance> tasks = new List<TaskInstance>();
        foreach (var loot in loots)
        {
            while (loot.count > 0)
            {

                var choosenTasks =
                            loot.tasks.FindAll(t => props.Any(p =>
                            p.GetAllTasks().Contains(t.task)));

                if (choosenTasks.Length == 0)
                {
                    if(loot.isQuest)
                        GenLog.Fatal("No Props for Tasks of quest Item {0}.", loot.item.name);
                    else
                        GenLog.Warning("No Props for Tasks of Item {0}. Skipped!", loot.item.name);
                    break;
                }
                var task = choosenTasks.RandomChoice(rand);

                if (loot.count < task.amount.min)
                {
                    GenLog.Warning("Amount {0} of generated loot {1} less than min amount {2}, which task {3} wants! Generated amount {0} used.",
                                    loot.count,
                                    loot.item.name,
                                    task.amount.min,
                                    task.task.name);
                }

                var taskInst = new TaskInstance(task.task,
                            null);
                var amount = RandomExtensions.Range(rand, task.amount.min, task.amount.max);
                amount = amount <= loot.count ? amount : loot.count;
                var items = new ItemInstance[]{new ItemInstance(loot.item,amount)};
                loot.count-=amount;
                // The post action gives the items, followed by the config's extra loot action when
                // set; the start condition requires room in the inventory for those items.
                taskInst.CustomPostAction = taskInst.CustomPostAction ?? new ComplexAction();
                taskInst.CustomPostAction.AddAction(new AddSpecificItemsAction(items));
                if(config.AdditionalLootAction != null)
                {
                    taskInst.CustomPostAction.AddAction(config.AdditionalLootAction);
                }
                taskInst.CustomStartTriggerCondition = new IsAvailablePlaceInInventory(items);
                taskInst.isQuest = loot.isQuest;
                tasks.Add(taskInst);
            }
        }
        return tasks;
    }

    /// <summary>
    /// Adds the candidate to each task that is already a key, that is, a task some instance needs;
    /// other tasks and a null array are ignored.
    /// </summary>
    private void SearchTaskAndAddProp(Dictionary<Task, List<PropAndState>> uniqueTasks,
                                      Task[] tasks,
                                      PropAndState propAndState)
    {
        if (tasks == null)
        {
            return;
        }

        foreach (var task in tasks)
        {
            List<PropAndState> list;
            if (uniqueTasks.TryGetValue(task, out list))
            {
                list.Add(propAndState);
                
            }
        }
    }


    /// <summary>
    /// Creates an entity for the prop and, when a state is given, sets it; a pair with a state must
    /// come from props whose entities are StatePropEntity, or the cast throws.
    /// </summary>
    private PropsEntity PrepareEntity(PropAndState propAndState, System.Random rand)
    {
        CommonProps        prop   = propAndState.Key;
        PropsEntity entity = prop.CreateEntity(rand);

        if (propAndState.Value != null)
        {
            StatePropEntity statePropEntity = (StatePropEntity)entity;
            statePropEntity.SetState(propAndState.Value.Name);
        }

        return entity;
    }

    /// <summary>
    /// Gives each task instance its own entity. First it maps every needed task to candidate props,
    /// or props in a given state, whose room tags meet the suitable ones. Then for each instance it
    /// picks a candidate by weight, creates the entity, finds or adds the matching task instance on
    /// it, copies the prepared post actions and start condition, and marks it quest when the
    /// instance is. Instances with no candidate are skipped with a warning, or a fatal log for
    /// quests.
    /// </summary>
    private List<PropsEntity> PrepareLootableEntities(
                                  List<TaskInstance> taskInstances,
                                  List<CommonProps> lootProps,
                                  List<RoomTag> suitableTags,
                                  ArcticBudgetConfig budget,
                                  System.Random rand)
    {
        List<PropsEntity>         entities    = new List<PropsEntity>();
        Dictionary<Task, List<PropAndState>> uniqueTasks = new Dictionary<Task, List<PropAndState>>();

        // Every instance's task gets an empty list; repeated tasks share one key.
        taskInstances.ForEach(instance => uniqueTasks[instance.task] = new List<PropAndState>());

        foreach (CommonProps prop in lootProps)
        {
            if (!prop.roomTags.IsIntersect(suitableTags))
                continue;

            if (!(prop.UseStates))
            {
                SearchTaskAndAddProp(uniqueTasks, prop.AllTasks,new PropAndState(prop, null));
            }
            else if (prop.states != null)
            {
                foreach (CommonProps.State state in prop.states)
                {
                    SearchTaskAndAddProp(uniqueTasks, state.AllTasks, new PropAndState(prop, state));
                }
            }
        }

        foreach (var instance in taskInstances)
        {
            List<PropAndState> props;
            if (uniqueTasks.TryGetValue(instance.task, out props))
            {
                if (props.Count == 0)
                {
                    if(instance.isQuest)
                        GenLog.Fatal("Impossible to find prop for quest {0}!.", instance.task.name);
                    else
                        GenLog.Warning("Impossible to find prop for {0}! Task skipped.", instance.task.name);
                    continue;
                }

                PropAndState propAndState = props.RandomChoiceProbability(rand);

                PropsEntity entity;
                // The random draw is made only when LootLockedConfig is set, since && stops early,
                // and locking also needs the prop to be listed as lockable.
                bool useLockedState = budget.LootLockedConfig != null && rand.NextFloat() <= budget.LootLockedConfig.Probability && budget.LootLockedConfig.PossibleLockedProps.Contains(propAndState.Key);

                // A stateless prop that gets locked is given a single "default" state carrying all
                // its tasks, so it is created as a state entity and can take the locked state
                // below.
                if (propAndState.Value == null && useLockedState != false)
                {
                    CommonProps.State defaultState = new CommonProps.State("default", propAndState.Key.AllTasks, 1, 0);
                    entity = propAndState.Key.CreateEntity(rand, new[] { defaultState });
                    propAndState = new PropAndState(propAndState.Key, defaultState);
                }
                else
                {
                    // Created without the Random, unlike the locked path and PrepareEntity.
                    entity = propAndState.Key.CreateEntity();
                }

                TaskInstance taskInstance;
                if (propAndState.Value == null)
                {
                    taskInstance = entity.Tasks.Find(task => task.task == instance.task);
                    if (taskInstance == null)
                    {
                        taskInstance = new TaskInstance(instance.task, entity);
                        entity.Tasks.Add(taskInstance);
                    }
                }
                else
                {
                    StatePropEntity statePropEntity = (StatePropEntity)entity;
                    statePropEntity.SetState(propAndState.Value.Name);

                    taskInstance =
                        statePropEntity.CurrentState.TaskInstances.Find(task => task.task == instance.task);

                    if (taskInstance == null)
                    {
                        taskInstance = new TaskInstance(instance.task, statePropEntity);
                        statePropEntity.CurrentState.TaskInstances.Add(taskInstance);
                    }
                    // Locking puts the locked state first and a state named _fakeUnlockState_
                    // last, both with the locked state's temperature, and starts the entity in the
                    // locked state; the task instance found above stays in the middle state set
                    // before.
                    if (useLockedState)
                    {
                        CommonProps.State lockState = budget.LootLockedConfig.LockedStates.RandomChoiceProbability(rand);
                        List<TaskInstance> taskForLockedState = lockState.AllTasks.ToList().ConvertAll(task => new TaskInstance(task, statePropEntity));
                        statePropEntity.States.Insert(0, new StatePropEntity.State { Name = lockState.Name, temperature = lockState.temperature, TaskInstances = taskForLockedState, commonState = lockState });
                        statePropEntity.States.Add(new StatePropEntity.State { Name = "_fakeUnlockState_", temperature = lockState.temperature, TaskInstances = new List<TaskInstance>(), commonState = lockState });
                        statePropEntity.SetState(lockState.Name);
                    }
                }

                // The instance's actions are appended, so actions already on the entity's task
                // instance run as well.
                taskInstance.CustomPostAction = taskInstance.CustomPostAction ?? new ComplexAction();
                taskInstance.CustomPostAction.AddActions(instance.CustomPostAction.CustomActions);
                taskInstance.CustomStartTriggerCondition = instance.CustomStartTriggerCondition;
                entity.SetQuest(instance.isQuest);
                entities.Add(entity);
            }
        }

        return entities;
    }

    /// <summary>
    /// For each utility entry, draws a count from maxAmountRange and makes that many entities, each
    /// with its own weighted choice of prop and state.
    /// </summary>
    private List<PropsEntity> PrepareUtilityEntities(
                                  List<PropsProbability> props,
                                  System.Random rand)
    {
        List<PropsEntity> entities = new List<PropsEntity>();

        foreach (PropsProbability propsProb in props)
        {
            int count = RandomExtensions.Range(rand, propsProb.maxAmountRange.min, propsProb.maxAmountRange.max);
            List<PropAndState> propsAndStates = propsProb.prop.PropsAndStates;

            for (int i = 0; i < count; ++i)
            {
                PropAndState propAndState = propsAndStates.RandomChoiceProbability(rand);

                PropsEntity propEntity = PrepareEntity(propAndState, rand);
                entities.Add(propEntity);
            }
        }

        return entities;
    }

    /// <summary>
    /// Makes one entity per prop and state pair of every scenery prop.
    /// </summary>
    private List<PropsEntity> PrepareSceneryEntities(List<CommonProps> scenery, System.Random rand)
    {
        return scenery.SelectMany(prop => prop.PropsAndStates)
                      .ToList()
                      .ConvertAll(propAndState => PrepareEntity(propAndState, rand));
    }

    /// <summary>
    /// Logs the props that could not be placed, raises a fatal log if any is a quest prop, and
    /// empties both lists; emptying them makes GetCountForTag zero, which ends the callers' loops.
    /// </summary>
    private void ReportAndClear(List<PropsEntity> lootable, List<PropsEntity> utility)
    {
        GenLog.Begin("[!] Remaining props deleted:");

        GenLog.List("LOOTABLE:", DistinctCount(lootable, p => p.Props.name));
        GenLog.List("UTILITY:", DistinctCount(utility, p => p.Props.name));

        if (lootable.Any(l => l.IsQuest == true) || utility.Any(u => u.IsQuest == true))
            GenLog.Fatal("[X] Can't insert some quest props!");

        lootable.Clear();
        utility.Clear();

        GenLog.End();
    }

    /// <summary>
    /// For each tag bucket, keeps finding or creating a room and filling it until the bucket's
    /// lootable and utility props are gone. It stops early when no rule exists for the tag, when no
    /// room can be had, or when a newly generated building takes nothing; the last two clear what
    /// is left. It yields after each filled room.
    /// </summary>
    private System.Collections.IEnumerator ThrowProps(ZoneShape zone, PropsByTag propsByTagAndType, System.Random rand)
    {
        foreach (var propsByTag in propsByTagAndType.Props)
        {
            var tag = propsByTag.Key;
            var propsByType = propsByTag.Value;

            while(propsByTagAndType.GetCountForTag(tag) > 0)
            {
                // The rule is only checked for existence here; CreateRoomForTag looks it up again.
                var rule = zone.config.buildings.common.FindRule(tag);

                if (rule == null)
                {
                    GenLog.Event("Can't find rule for tag {0}", tag.name);
                    break;
                }

                // Snapshots taken before the room is found, for the check after filling.
                int buildingCount = zone.buildings.Count;
                int propsCount = propsByTagAndType.GetCountForTag(tag);
                var room = CreateRoomForTag(zone, tag, rand);

                if (room == null)
                {
                    GenLog.Event("Room can't be created for tag {0}", tag.name);

                    //Очищаем оставшиеся лут и утилити. Иначе получим бесконечный двойной цикл
                    ReportAndClear(propsByType.Lootable, propsByType.Utility);

                    break;
                }

                // prioritize is false, so the lists are used in the order PrepareBudget gave them.
                FillRoomByPropsByTag(zone, room, propsByType, rand, false);

                // A new building whose room takes none of the remaining props ends the pass, as a
                // room that can't be created does; otherwise each pass would add another building.
                if (zone.buildings.Count > buildingCount && propsByTagAndType.GetCountForTag(tag) == propsCount)
                {
                    ReportAndClear(propsByType.Lootable, propsByType.Utility);
                    break;
                }
                
                yield return null;
            }
        }
    }

    /// <summary>
    /// Places a budget's props inside one building using the template's rules, without yielding.
    /// Each pass fills a room and marks it filled, so rooms run out and the pass that finds none
    /// clears the rest.
    /// </summary>
    private void ThrowProps(ZoneShape zone,
        BuildingTemplate template,
        ArcticBudgetConfig budget,
        BuildingShape building,
        PropsByTag propsByTagAndType, Random rand)
    {
        GenLog.Begin("THROW_PROPS");

        foreach (var propsByTag in propsByTagAndType.Props)
        {
            var tag = propsByTag.Key;
            var propsByType = propsByTag.Value;

            while (propsByTagAndType.GetCountForTag(tag) > 0)
            {
                var rule = template.FindRule(tag);

                if (rule == null)
                {
                    GenLog.Event("Can't find rule for tag {0}", tag.name);
                    break;
                }

                RoomEntity room = CreateRoomForTagInBuilding(building, rule, rand, budget);

                if (room == null)
                {
                    GenLog.Event("Room can't be created for tag {0}", tag.name);

                    ReportAndClear(propsByType.Lootable, propsByType.Utility);

                    break;
                }

                FillRoomByPropsByTag(zone, room, propsByType, rand, false);
            }
        }
        GenLog.End();
    }

    /// <summary>
    /// Fills one room from a tag bucket in phases: quest entities first, then high-priority ones,
    /// then a loop that mixes utility, lootable and scenery to keep each kind's share near the room
    /// rule's percentages, until the room is full or nothing fits. Placed entities leave the bucket
    /// lists, while scenery stays. The room is marked filled at the end either way.
    /// </summary>
    private void FillRoomByPropsByTag(ZoneShape zone, RoomEntity room, PropsByType propsByType, Random rand, bool prioritize)
    {
        GenLog.Begin("{0} in {1}", room.Tag != null ? room.Tag.name : "Untagged", room.Building.Shape.tag.name);

        Dictionary<CommonProps, int> propInRoomCount = new Dictionary<CommonProps, int>();

        // Fixes a per-room target count once per props, drawn from maxInRoom, and drops list
        // entries whose props have no model. Walking backwards keeps RemoveAt from skipping
        // entries. A props already counted, even from another list, keeps its first target.
        Action<string, System.Collections.IList> CountProps = (string name, System.Collections.IList props) =>
        {
            if (props.Count == 0)
            {
                return;
            }

            List<CommonProps> propsAll = new List<CommonProps>();
            foreach (object p in props)
                propsAll.Add((p is CommonProps) ? (CommonProps) p : ((PropsEntity) p).Props);

            GenLog.Begin(name);

            for (int i = props.Count - 1; i >= 0; --i)
            {
                CommonProps prop = (props[i]  is CommonProps) ? (CommonProps) props[i] : ((PropsEntity) props[i]).Props;
                PropsEntity entItem = (props[i] as PropsEntity);

                // satisfy the previously generated insert counts (especially for StatePropEntity)
                if (propInRoomCount.ContainsKey(prop))
                    continue;

                int targetCount = RandomExtensions.Range(rand, prop.maxInRoom.min, prop.maxInRoom.max);

                if (!prop.Model) {
                    GenLog.Warning("{0} hasn't model! Props skipped.", prop.name);
                    props.RemoveAt(i);
                    continue;
                }

                // Used only for the log: how many list entries share this props.
                int propCnt = propsAll.Count(p => p == prop);
                GenLog.Event("{0}:{2}({1})", (entItem == null) ? prop.name : entItem.LogDesc, targetCount, propCnt);

                propInRoomCount[prop] = targetCount;
            }

            GenLog.End();
        };

        List<PropsEntity> lootable = propsByType.Lootable;
        List<PropsEntity> utility = propsByType.Utility;
        List<CommonProps> scenery = propsByType.Scenery;
        
        GenLog.Begin("PROPS_COUNT");
        CountProps("LOOTABLE", lootable);
        CountProps("UTILITY", utility);
        CountProps("SCENERY", scenery);
        GenLog.End();

        // Scenery is placed as a fresh entity in a weighted state, and the room target for its
        // props applies.
        Func<CommonProps, PropsEntity, bool> insertCommonProp = (CommonProps commonProp, PropsEntity nearly) =>
        {
            var propAndState = commonProp.PropsAndStates.RandomChoiceProbability(rand);
            PropsEntity entity = PrepareEntity(propAndState, rand);
            if (InsertPropInRoom(zone, entity, room, propInRoomCount[propAndState.Key], nearly))
            {
                return true;
            }
            return false;
        };

        // Tries each distinct scenery props once and stops at the first that is placed; the
        // scenery list itself never shrinks.
        Func<List<CommonProps>, bool> tryInsertCommonProps = (List<CommonProps> props) =>
        {
            foreach (var prop in props.Distinct())
            {
                if (insertCommonProp(prop, null))
                {
                    return true;
                }
            }

            return false;
        };

        // A placed entity is removed from the list it came from.
        Func<PropsEntity, List<PropsEntity>, PropsEntity, bool> insertEntity = (prop, props, nearly) =>
        {
            if (InsertPropInRoom(zone, prop, room, propInRoomCount[prop.Props], nearly))
            {
                props.Remove(prop);
                return true;
            }

            return false;
        };

        // Tries one entity per distinct props, the first in the list. Returning right after a
        // successful insert matters, because insertEntity removes from the list being enumerated.
        // skipPrio leaves high-priority props for their own phase.
        Func<List<PropsEntity>, bool, bool> tryInsertEntity = (List<PropsEntity> props, bool skipPrio) =>
        {
            foreach (PropsEntity prop in props.DistinctBy(p => p.Props))
            {
                if (skipPrio && prop.Props.highPriority) continue; //skip high priority props
                if (insertEntity(prop, props, null))
                {
                    return true;
                }
            }

            return false;
        };

        // Orders props by placement constraint: visible-wall-only first, then corner, near-wall,
        // far-wall-street, apart and random positions; any other position ranks after these.
        Comparison<CommonProps> propsComp = (CommonProps a, CommonProps b) =>
        {
            if (a.OnlyVisibleWalls != b.OnlyVisibleWalls)
            {
                return a.OnlyVisibleWalls ? -1 : 1;
            }

            bool aIsCorner = a.PropPosition == Position.CornerLeft || a.PropPosition == Position.CornerRight;
            bool bIsCorner = b.PropPosition == Position.CornerLeft || b.PropPosition == Position.CornerRight;

            if (aIsCorner != bIsCorner)
            {
                return aIsCorner ? -1 : 1;
            }

            bool aIsNear = a.PropPosition == Position.NearWall;
            bool bIsNear = b.PropPosition == Position.NearWall;

            if (aIsNear != bIsNear)
            {
                return aIsNear ? -1 : 1;
            }

            bool aIsStreet = a.PropPosition == Position.FarWallStreet;
            bool bIsStreet = b.PropPosition == Position.FarWallStreet;

            if (aIsStreet != bIsStreet)
            {
                return aIsStreet ? -1 : 1;
            }

            bool aIsApart = a.PropPosition == Position.Apart;
            bool bIsApart = b.PropPosition == Position.Apart;

            if (aIsApart != bIsApart)
            {
                return aIsApart ? -1 : 1;
            }

            bool aIsAnywhere = a.PropPosition == Position.Random;
            bool bIsAnywhere = b.PropPosition == Position.Random;

            if (aIsAnywhere != bIsAnywhere)
            {
                return aIsAnywhere ? -1 : 1;
            }

            return 0;
        };


        // Ties are broken by a random -1 or 1.
        Comparison<CommonProps> propsCompShuffle = (CommonProps a, CommonProps b) =>
        {
            int res = propsComp(a, b);
            if (res != 0)
            {
                return res;
            }

            return rand.Next(2) * 2 - 1;
        };

        // Quest entities sort before all others.
        Comparison<PropsEntity> propsEntityComparison = (PropsEntity a, PropsEntity b) =>
        {
            if (a.IsQuest != b.IsQuest)
            {
                return a.IsQuest ? -1 : 1;
            }

            return propsCompShuffle(a.Props, b.Props);
        };
        
        // questEntities is a copy, and placing one removes it only from this copy, so the
        // RemoveAll calls below drop from the bucket exactly the quest entities that were placed.
        List<PropsEntity> questEntities = new List<PropsEntity>();
        questEntities.AddRange(lootable.Where(e => e.IsQuest));
        questEntities.AddRange(utility.Where(e => e.IsQuest));
        if (questEntities.Count > 0)
        {
            GenLog.Begin("QUEST");
            // Repeats until the copy is empty or a whole pass places nothing.
            while (questEntities.Count > 0 && tryInsertEntity(questEntities, false))
            {
            }
            GenLog.End();
        }

        lootable.RemoveAll(e => e.IsQuest && !questEntities.Contains(e));
        utility.RemoveAll(e => e.IsQuest && !questEntities.Contains(e));

        //insert high priority props
        List<PropsEntity> prioProps = new List<PropsEntity>();
        // Same copy-and-remove scheme for high-priority entities; the ones left unplaced stay in
        // the bucket but are skipped by the main loop.
        prioProps.AddRange(lootable.Where( (e) => e.Props.highPriority) );
        prioProps.AddRange(utility.Where( (e) => e.Props.highPriority) );
        if (prioProps.Count > 0)
        {
            GenLog.Begin("HIGH_PRIORITY");
            while (prioProps.Count > 0 && tryInsertEntity(prioProps, false))
            {
            }
            GenLog.End();
        }

        lootable.RemoveAll(e => e.Props.highPriority && !prioProps.Contains(e));
        utility.RemoveAll(e => e.Props.highPriority && !prioProps.Contains(e));

        int usedCount = 0;
        int utilityCount = 0;
        int lootableCount = 0;
        int sceneryCount = 0;

        GenLog.Begin("INSERTION");
        while (!room.IsFull)
        {
            if (prioritize)
            {
                lootable.Sort(propsEntityComparison);
                utility.Sort(propsEntityComparison);
                scenery.Sort(propsCompShuffle);
            }

            // Each kind's share of what this room has received so far; all are zero before the
            // first insert.
            float cLootablePercentage = usedCount > 0 ? (float)lootableCount / (float)usedCount : 0;
            float cUtilityPercentage = usedCount > 0 ? (float)utilityCount / (float)usedCount : 0;
            float cSceneryPercentage = usedCount > 0 ? (float)sceneryCount / (float)usedCount : 0;

            // Only kinds that still have props take part, and their limits are renormalised by the
            // sum. Example: limits lootable 0.5, utility 0.3, scenery 0.2 with utility empty give
            // caps 0.5/0.7 ≈ 0.71 and 0.2/0.7 ≈ 0.29. A kind is tried in this step while its share
            // is at or below its cap.
            float totalWeiths =
                (lootable.Count > 0 ? room.rule.MaxLootablePercentage : 0) +
                (utility.Count > 0 ? room.rule.MaxUtilityPercentage : 0) +
                (scenery.Count > 0 ? room.rule.MaxSceneryPercentage : 0);

            // No kind has both props and a non-zero limit, so nothing more can go in.
            if (totalWeiths == 0)
            {
                break;
            }

            bool tryInsertLootable = lootable.Count > 0 && cLootablePercentage <= room.rule.MaxLootablePercentage / totalWeiths;
            bool tryInsertUtility = utility.Count > 0 && cUtilityPercentage <= room.rule.MaxUtilityPercentage / totalWeiths;
            bool tryInsertScenery = scenery.Count > 0 && cSceneryPercentage <= room.rule.MaxSceneryPercentage / totalWeiths;

            GenLog.Event("STEP: U:{0}{3} L:{1}{4} S:{2}{5}",
                cUtilityPercentage,
                cLootablePercentage,
                cSceneryPercentage,
                utility.Count > 0 ? "(" + (room.rule.MaxUtilityPercentage / totalWeiths) + ")" : string.Empty,
                lootable.Count > 0 ? "(" + (room.rule.MaxLootablePercentage / totalWeiths) + ")" : string.Empty,
                scenery.Count > 0 ? "(" + (room.rule.MaxSceneryPercentage / totalWeiths) + ")" : string.Empty
                );

            bool weChose = false;
            // Kinds are tried in the order utility, lootable, scenery, and more than one may
            // succeed in one step. If none does, one kind held back by its cap but still holding
            // props is enabled and the step is retried; when none is left to enable, the loop
            // gives up.
            while (weChose == false)
            {
                if (tryInsertUtility && tryInsertEntity(utility, true))
                {
                    utilityCount++;
                    weChose = true;
                    usedCount++;
                }

                if (tryInsertLootable && tryInsertEntity(lootable, true))
                {
                    lootableCount++;
                    weChose = true;
                    usedCount++;
                }

                if (tryInsertScenery && tryInsertCommonProps(scenery))
                {
                    sceneryCount++;
                    weChose = true;
                    usedCount++;
                }

                if (weChose)
                {
                    break;
                }

                if (tryInsertLootable == false && lootable.Count > 0)
                {
                    tryInsertLootable = true;
                }
                else if (tryInsertUtility == false && utility.Count > 0)
                {
                    tryInsertUtility = true;

                }
                else if (tryInsertScenery == false && scenery.Count > 0)
                {
                    tryInsertScenery = true;

                }
                else
                {
                    break;
                }
            }

            // No insertion even with every kind allowed means the room takes nothing more.
            if (weChose == false && weChose == false)
            {
                break;
            }
        }

        GenLog.End();

        // Marking the shape filled keeps FindRoomForTagInBuilding, CreateRoomForTagInBuilding and
        // PrepareBuildingsMaxLoot from choosing this room again.
        room.Shape.isFilled = true;

        GenLog.End();
    }

    /// <summary>
    /// Scatters the scenery the budget allows for this room. Props are shuffled by random keys;
    /// each draws a target count from maxInRoom, and those drawing zero are dropped. Each remaining
    /// props gets one entity in a weighted state, inserted with its count as the room target. A
    /// failed insert moves on to the next props, and insertion stops once the room is full.
    /// </summary>
    private void FillRoomProps(ArcticBudgetConfig budget, ZoneShape zone, RoomEntity room, Random rand)
    {
        Profile.Interval("FillRoomProps::PrepareScenery");

        List<CommonProps> scenery = budget.AllProps.Scenery.Props.FindAll(pr => pr.IsMet(room.Shape));

        scenery = scenery.OrderBy(prop => rand.Next()).ToList();

        List<KeyValuePair<PropAndState, int>> pals = new List<KeyValuePair<PropAndState, int>>();
        
        foreach (var prop in scenery)
        {
            int count = RandomExtensions.Range(rand, prop.maxInRoom.min, prop.maxInRoom.max);
            List<PropAndState> availableStates = prop.PropsAndStates;

            if (count > 0)
            {
                pals.Add(new KeyValuePair<PropAndState, int> (availableStates.RandomChoiceProbability(rand), count));
            }
        }

        Profile.Interval("FillRoomProps::Insertion");

        foreach (var kvp in pals)
        {
            var propEntity = PrepareEntity(kvp.Key, rand);

            if (InsertPropInRoom(zone, propEntity, room, kvp.Value, null))
            {
                if (room.IsFull)
                {
                    break;
                }
            }
        }

        Profile.IntervalEnd();
    }
}
