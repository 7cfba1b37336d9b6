internal partial class CoachRoster
{
	/// <summary>
	/// Number of entries at the front of Tournaments that are in use. EnterTournament fills index
	/// ActiveTourCount and then increments it. WriteTo and Load serialize only this many
	/// tournaments. Bit i of a member's PayFor and TravelWith masks refers to Tournaments[i] for i
	/// below this count.
	/// </summary>
	internal int ActiveTourCount;

	/// <summary>
	/// Stays -1 after a Reset without a coach number. EnterTournament copies it into each entry,
	/// and IsHumanCoached compares against it.
	/// </summary>
	internal int CoachNum;

	/// <summary>
	/// Reset sets this to 0. SettleMemberWages lowers it each time it releases a member whose wage
	/// no tournament could pay.
	/// </summary>
	internal int PendingDrops;

	internal int WeekCounter;

	internal int CountryId;

	/// <summary>
	/// Reset puts this at -2, whatever the other arguments are.
	/// </summary>
	internal int ProgressState;

	internal int SessionCount;

	internal float TechniqueWeight;

	internal float FitnessWeight;

	internal float MentalWeight;

	internal float EnduranceWeight;

	/// <summary>
	/// Computed by InitCoachRecord as floor(EnduranceWeight * 40 + 55.5). With the default
	/// EnduranceWeight of 0.5 that is floor(75.5) = 75.
	/// </summary>
	internal float ValueCeiling;

	internal float ConsistencyWeight;

	internal float Confidence;

	internal float Fatigue;

	/// <summary>
	/// Bit set indexed by EquipmentType value and tested by HasFlag. Reset leaves exactly one bit
	/// set.
	/// </summary>
	internal int FlagMask;

	/// <summary>
	/// Compared with CoachTournament.GroupKey in IsHumanCoached. Reset sets it to -1 and copies it
	/// into the AssignKey of member slot 30.
	/// </summary>
	internal short ActiveKey;

	internal short FirstWeek;

	internal short ReserveRank;

	/// <summary>
	/// Reset sets this from a setting plus one, so the default of 5 gives 6. It stays 0 when Reset
	/// is called with coachNum -1.
	/// </summary>
	internal short RecruitWeeks;

	internal short StartWeek;

	internal short EndWeek;

	internal short LastWeek;

	/// <summary>
	/// Holds 10 plans per year slot (10 * Draw2.MaxYear2). All of them are saved and loaded, so the
	/// saved layout depends on MaxYear2.
	/// </summary>
	internal CoachRoster.CoachPlan[] Plans;

	internal short PlanCursor;

	/// <summary>
	/// Draw2.MaxYear2 rows of 6 ints. WriteTo and Load walk it row by row.
	/// </summary>
	internal int[][] RatingGrid;

	/// <summary>
	/// Nine preallocated slots. Only the first ActiveTourCount of them are meaningful and
	/// serialized. EnterTournament asserts that a free slot remains.
	/// </summary>
	internal CoachRoster.CoachTournament[] Tournaments;

	internal string Title = string.Empty;

	/// <summary>
	/// Twenty schedules. Reset replaces the whole array with a fresh one.
	/// </summary>
	internal TrainingSchedule[] Staff = ArrayFactory.bwx<TrainingSchedule>(20);

	/// <summary>
	/// Thirty-one member slots. Num -1 marks a slot as empty. When Reset gets a real coach number,
	/// slot 30 is bound to competitor 80.
	/// </summary>
	internal CoachRoster.MemberSlot[] Members = ArrayFactory.bwx<CoachRoster.MemberSlot>(31);

	/// <summary>
	/// Arrays are allocated before Reset because Reset and Load write into them. useDefaults avoids
	/// the world-tour lookup and the random pick, and coachNum -1 makes Reset return before it
	/// touches competitor 80 or the "Coach" settings.
	/// </summary>
	public CoachRoster()
	{
		this.Tournaments = ArrayFactory.bwx<CoachRoster.CoachTournament>(9);
		this.RatingGrid = ArrayFactory.bwy<int>(Draw2.MaxYear2, 6);
		this.Plans = ArrayFactory.bwx<CoachRoster.CoachPlan>(10 * Draw2.MaxYear2);
		this.Reset(-1, false, true);
	}

	/// <summary>
	/// Writes every field in a fixed order that Load reads back in the same order. No array lengths
	/// are stored, so both sides must allocate the same sizes. The returned 3 equals the highest
	/// version any Load here branches on (WinStreak as a short from version 3).
	/// </summary>
	internal int WriteTo(DataFile stream)
	{
		stream.WriteInt(this.ActiveTourCount);
		stream.WriteInt(this.CoachNum);
		stream.WriteInt(this.PendingDrops);
		stream.WriteInt(this.WeekCounter);
		stream.WriteInt(this.CountryId);
		stream.WriteInt(this.ProgressState);
		stream.WriteInt(this.SessionCount);
		// Specialty is stored as a single byte, so its values must fit in 0–255.
		stream.WriteByte((byte)this.Specialty);
		stream.WriteFloat(this.TechniqueWeight);
		stream.WriteFloat(this.FitnessWeight);
		stream.WriteFloat(this.MentalWeight);
		stream.WriteFloat(this.EnduranceWeight);
		stream.WriteFloat(this.ValueCeiling);
		stream.WriteFloat(this.ConsistencyWeight);
		stream.WriteFloat(this.Confidence);
		stream.WriteFloat(this.Fatigue);
		stream.WriteString(this.Title);
		stream.WriteInt(this.FlagMask);
		stream.WriteShort(this.ActiveKey);
		stream.WriteShort(this.FirstWeek);
		stream.WriteShort(this.ReserveRank);
		stream.WriteShort(this.RecruitWeeks);
		stream.WriteShort(this.StartWeek);
		stream.WriteShort(this.EndWeek);
		stream.WriteShort(this.LastWeek);
		// Every plan is written, whether or not it is used, so the record size is fixed by
		// Plans.Length.
		for (int i = 0; i < this.Plans.Length; i++)
		{
			this.Plans[i].Write(stream);
		}
		stream.WriteShort(this.PlanCursor);
		for (int j = 0; j < this.RatingGrid.Length; j++)
		{
			for (int k = 0; k < this.RatingGrid[j].Length; k++)
			{
				stream.WriteInt(this.RatingGrid[j][k]);
			}
		}
		// All 20 staff schedules are written, each by its own Save method.
		for (int l = 0; l < this.Staff.Length; l++)
		{
			this.Staff[l].Save(stream);
		}
		for (int m = 0; m < this.Members.Length; m++)
		{
			this.Members[m].Write(stream);
		}
		// Only active tournaments are written. Load knows how many to read because ActiveTourCount
		// comes first in the stream.
		for (int n = 0; n < this.ActiveTourCount; n++)
		{
			this.Tournaments[n].WriteTo(stream);
		}
		return 3;
	}

	/// <summary>
	/// Reads the WriteTo layout into the arrays the constructor already allocated. It passes
	/// version down so nested records can fall back for older data.
	/// </summary>
	internal void Load(DataFile stream, int version)
	{
		this.ActiveTourCount = stream.ReadInt();
		this.CoachNum = stream.ReadInt();
		this.PendingDrops = stream.ReadInt();
		this.WeekCounter = stream.ReadInt();
		this.CountryId = stream.ReadInt();
		this.ProgressState = stream.ReadInt();
		this.SessionCount = stream.ReadInt();
		this.Specialty = (StatKind)stream.ReadByte();
		this.TechniqueWeight = stream.ReadFloat();
		this.FitnessWeight = stream.ReadFloat();
		this.MentalWeight = stream.ReadFloat();
		this.EnduranceWeight = stream.ReadFloat();
		this.ValueCeiling = stream.ReadFloat();
		this.ConsistencyWeight = stream.ReadFloat();
		this.Confidence = stream.ReadFloat();
		this.Fatigue = stream.ReadFloat();
		this.Title = stream.ReadString();
		this.FlagMask = stream.ReadInt();
		this.ActiveKey = stream.ReadShort();
		this.FirstWeek = stream.ReadShort();
		this.ReserveRank = stream.ReadShort();
		this.RecruitWeeks = stream.ReadShort();
		this.StartWeek = stream.ReadShort();
		this.EndWeek = stream.ReadShort();
		this.LastWeek = stream.ReadShort();
		for (int i = 0; i < this.Plans.Length; i++)
		{
			this.Plans[i].Load(stream, version);
		}
		this.PlanCursor = stream.ReadShort();
		for (int j = 0; j < this.RatingGrid.Length; j++)
		{
			for (int k = 0; k < this.RatingGrid[j].Length; k++)
			{
				this.RatingGrid[j][k] = stream.ReadInt();
			}
		}
		for (int l = 0; l < this.Staff.Length; l++)
		{
			this.Staff[l].Load(stream, version);
		}
		for (int m = 0; m < this.Members.Length; m++)
		{
			this.Members[m].Load(stream, version);
		}
		// Tournament slots at or beyond the loaded ActiveTourCount are not touched and keep their
		// previous contents.
		for (int n = 0; n < this.ActiveTourCount; n++)
		{
			this.Tournaments[n].Load(stream, version);
		}
	}

	/// <summary>
	/// coachNum -1 clears the roster and stops before any coach record is set up. keepProfile keeps
	/// the title, country, specialty and weights, and skips InitCoachRecord. useDefaults picks
	/// fixed country and specialty values instead of a lookup and a random draw.
	/// </summary>
	internal void Reset(int coachNum = -1, bool keepProfile = false, bool useDefaults = false)
	{
		this.ActiveTourCount = 0;
		this.PendingDrops = 0;
		this.CoachNum = coachNum;
		this.SessionCount = 0;
		// MemberSlot is a class, so writing AssignKey through this local changes Members[30]
		// itself.
		CoachRoster.MemberSlot coachSlot = this.Members[30];
		this.ActiveKey = -1;
		coachSlot.AssignKey = -1;
		this.ProgressState = -2;
		this.WeekCounter = 0;
		this.Confidence = 0f;
		this.Fatigue = 0f;
		if (!keepProfile)
		{
			this.Title = "Coach";
			// With useDefaults the country is 0. Otherwise its index is looked up from the world
			// tour.
			this.CountryId = (useDefaults ? 0 : CGame.WorldTour.FindIndex("Fr", Draw2.SortOrder.bwu));
			// The random pick is shifted up by one, the same offset as the default value 1.
			this.Specialty = (StatKind)(useDefaults ? 1 : (CGame.WorldTour.RandomInt(5) + 1));
			this.TechniqueWeight = 0.75f;
			this.FitnessWeight = 0.5f;
			this.MentalWeight = 0.25f;
			this.EnduranceWeight = 0.5f;
			this.ConsistencyWeight = 0.5f;
		}
		if (Helpers.Settings != null)
		{
			// The setting is clamped to 0..13 so the shift stays inside an int. The default 3
			// gives 1 << 3 = 8, the same value as the fallback below.
			this.FlagMask = 1 << UnityEngine.Mathf.Clamp(Helpers.Settings.GetInt("WT_Intern", "NG_Court", 3, true), 0, 13);
		}
		else
		{
			this.FlagMask = 8;
		}
		// Chained assignment: all six week and rank fields become 0.
		this.FirstWeek = this.ReserveRank = this.RecruitWeeks = this.StartWeek = this.EndWeek = this.LastWeek = 0;
		// Marks every slot empty. SettleMemberWages skips slots with Num below 0, and
		// FindMemberIndex(-1) therefore returns the first free slot.
		for (int i = 0; i < 31; i++)
		{
			this.Members[i].Num = -1;
		}
		// No training schedule is recorded yet.
		this.Staff = ArrayFactory.bwx<TrainingSchedule>(20);
		// Without a coach number, competitor 80, Members[30].Num, RecruitWeeks and PlanCursor are
		// left as they are after the clearing above.
		if (coachNum == -1)
		{
			return;
		}
		this.RecruitWeeks = (short)(Helpers.Settings.GetInt("Coach", "MinNbWeekRecruit", 5, true) + 1);
		// Competitor 80 is the record the coach's own member slot points to. Its wage is set to 0,
		// and SettleMemberWages skips Num 80 in any case.
		Competitor coach = CGame.WorldTour.Competitors[80];
		coach.dkl = StatKind.ddo;
		coach.Measurements[1] = 0f;
		coach.Measurements[2] = 0f;
		coach.WeeklyWage = 0;
		coach.Plane = 1;
		coach.Hotel = 1;
		// ownSlot is the same object as coachSlot. ActiveKey was set to -1 earlier in this method,
		// so AssignKey stays -1 here.
		CoachRoster.MemberSlot ownSlot = this.Members[30];
		ownSlot.Num = 80;
		ownSlot.PayFor = ownSlot.TravelWith = 0;
		ownSlot.AssignKey = this.ActiveKey;
		this.PlanCursor = 0;
		if (!keepProfile)
		{
			this.InitCoachRecord();
		}
	}

	/// <summary>
	/// Fills competitor 80 from the current profile weights, so call it after TechniqueWeight,
	/// EnduranceWeight and Specialty are set. With TechniqueWeight 0.75, Measurements[0] =
	/// (int)(0.75 * 12 + 3.5) = (int)12.5 = 12.
	/// </summary>
	internal void InitCoachRecord()
	{
		Competitor coach = CGame.WorldTour.Competitors[80];
		coach.Name = Localization.GetText("Coach", true, 0);
		coach.btz = CGame.WorldTour.uz(coach.Name, 16);
		coach.bua = CGame.WorldTour.uz(coach.Name, 8);
		this.ValueCeiling = UnityEngine.Mathf.Floor(this.EnduranceWeight * 40f + 55.5f);
		coach.Measurements[0] = (int)(this.TechniqueWeight * 12f + 3.5f);
		coach.dkk = this.Specialty;
	}

	/// <summary>
	/// The row is the kind's offset from EquipmentType.dep, so dep maps to row 0 and the table
	/// allows seven kinds. Stored values are percentages: an entry of 40 returns 0.4.
	/// </summary>
	internal float GetSkillWeight(EquipmentType kind, int column = 0)
	{
		return (float)CoachRoster.SkillWeights[(int)(kind - EquipmentType.dep)][column] * 0.01f;
	}

	/// <summary>
	/// The enum value is the bit number. With FlagMask 8, only the kind whose value is 3 returns
	/// true.
	/// </summary>
	internal bool HasFlag(EquipmentType kind)
	{
		return (this.FlagMask & 1 << (int)kind) != 0;
	}

	/// <summary>
	/// Ids 0–8 are unchanged, and 9 and above move up by 501, so 9 becomes 510. FromExtendedId
	/// undoes this for ids from 510 up, so 9 → 510 → 9 round-trips.
	/// </summary>
	internal static int ToExtendedId(int id)
	{
		if (id >= 9)
		{
			id += 501;
		}
		return id;
	}

	internal static EquipmentType FromExtendedId(int id)
	{
		if (id >= 510)
		{
			id += -501;
		}
		return (EquipmentType)id;
	}

	/// <summary>
	/// dep wins whenever its bit is set. Otherwise the first set kind from dem to dfr in enum order
	/// is returned in extended form, so kinds valued 9 or more come back shifted by 501. With no
	/// bit set it falls back to dep.
	/// </summary>
	internal EquipmentType FirstActiveFlag()
	{
		if (this.HasFlag(EquipmentType.dep))
		{
			return EquipmentType.dep;
		}
		for (EquipmentType kind = EquipmentType.dem; kind <= EquipmentType.dfr; kind++)
		{
			if (this.HasFlag(kind))
			{
				return (EquipmentType)CoachRoster.ToExtendedId((int)kind);
			}
		}
		return EquipmentType.dep;
	}

	/// <summary>
	/// Appends a tournament record for the player in slot ActiveTourCount and resets its state. It
	/// places the entry either at its venue or in the coach center. It replays the last 52 weeks of
	/// results into the entry and presets four tactics. The counter is raised only after the record
	/// is filled.
	/// </summary>
	internal void EnterTournament(int playerNum)
	{
		Assert.Check(this.ActiveTourCount < this.Tournaments.Length, string.Empty);
		// The slot object is reused, so fields not assigned below keep the values from its
		// previous occupant.
		CoachRoster.CoachTournament tour = this.Tournaments[this.ActiveTourCount];
		Player player = CGame.WorldTour.GetPlayer(playerNum);
		tour.TourNum = playerNum;
		tour.Stats.Female = CGame.WorldTour.m_WTA;
		tour.Stats.Soul = PlayerRole.djw;
		// Only the Tournament field of each of the 53 slots is set to -1. IsWithdrawn and IsPaid
		// are left as they were.
		foreach (CoachRoster.CoachTournament.TournamentSlot slot in tour.TournamentSlots)
		{
			slot.Tournament = -1;
		}
		// Clears the seed of every stored match in both rows, 52 * MaxYear2 per row.
		MatchResult[][] matches = tour.Matches;
		for (int j = 0; j < matches.Length; j++)
		{
			foreach (MatchResult match in matches[j])
			{
				match.Seed = -1;
			}
		}
		player.bhd(-1);
		tour.TourKind = (player.Junior ? TourType.dto : TourType.dtn);
		tour.PlaneClass = 1;
		tour.HotelStar = 1;
		tour.MatchTactic = player.Style;
		tour.DoQualif = QualifMode.dch;
		tour.Objective = -1;
		tour.InjuryNum = tour.Sponsor = -1;
		tour.InjuryGravity = InjurySeverity.dgc;
		tour.ResetState(); // no injury, full energy (Exertion over MaxExertion)
		tour.SponsorNbWeek = 0;
		tour.SponsorWage = 0;
		tour.SeedRank = -1;
		tour.LastMatchWeek = -1;
		// Copies LastMatchWeek, which was just set, so both are -1.
		tour.DrawIndex = tour.LastMatchWeek;
		// Chained assignment: all four slots take the same calendar value.
		tour.SlotA = (tour.SlotC = (tour.SlotB = (tour.SlotD = (short)CGame.WorldTour.Calendar.btp)));
		tour.BonusLevel = -1;
		TournamentEntry entry = CGame.WorldTour.GetEntrant(playerNum);
		// A seeded entry is placed in its venue's country zone, and it takes the venue's ground as
		// training surface only if none is set yet. An unseeded entry goes to the coach center
		// with no location and a surface from FirstActiveFlag, which TargetSurfaceId mirrors.
		if (entry.Seed != -1)
		{
			entry.InCoachCenter = false;
			Draw2.Tournament venue = CGame.WorldTour.Banks[(int)entry.Seed];
			entry.CurrentLocation = CGame.WorldTour.Countries[(int)venue.Country].Zone;
			if (entry.TrainingSurface == -1)
			{
				entry.TrainingSurface = (short)venue.Ground;
			}
		}
		else
		{
			entry.InCoachCenter = true;
			entry.CurrentLocation = -1;
			entry.TrainingSurface = (short)this.FirstActiveFlag();
			tour.TargetSurfaceId = (int)entry.TrainingSurface;
		}
		entry.Human = true;
		entry.CoachNum = this.CoachNum;
		// Mode records the index this tour is about to occupy, since ActiveTourCount is
		// incremented only at the end. IsHumanCoached uses it to find the tour again.
		entry.Mode = (byte)this.ActiveTourCount;
		CGame.WorldTour.qv(entry, CGame.WorldTour.bbx(entry.TrainingSurface, null, 2f));
		// TourStake and ReturnEnergy receive the same computed value.
		tour.TourStake = (tour.ReturnEnergy = CGame.WorldTour.rp(entry));
		// The base passed on is ten times the stake plus 5000, so a stake of 100 gives 6000.
		tour.Cash = Draw2.rf((int)(tour.TourStake * 10f) + 5000, 3, 25);
		tour.FormRating = player.Skill[24];
		tour.ConditionRating = player.Skill[25];
		tour.RestWeeks = (player.bhe() ? 7 : 8);
		tour.RecoverWeeks = 0;
		ArrayFactory.Clear<int>(tour.RoundScores);
		// Skipped in week 0, where the first index would be (-1 + 0) % 52 = -1, because C#'s %
		// keeps the sign. From week 10 the walk covers indices 9..51 and then wraps to 0..8.
		if (CGame.WorldTour.Calendar.Week > 0)
		{
			int startWeek = CGame.WorldTour.Calendar.Week - 1;
			for (int k = 0; k < 2; k++)
			{
				for (int l = 0; l < 52; l++)
				{
					MatchResult result = player.Results[k][(startWeek + l) % 52];
					// Results with no seed, or with the bkv flag, are ignored. Of the rest, only
					// categories with TypeRank 0 are replayed, through one of two calls depending
					// on whether LostRound is 0, with row k passed on.
					if (result.Seed != -1 && !result.HasFlag(MatchResult.DrawFlag.bkv))
					{
						Draw2.Tournament venue2 = CGame.WorldTour.Banks[(int)result.Seed];
						Draw2.TournamentCategory category = CGame.WorldTour.Categories[(int)venue2.Category];
						if (category.TypeRank == 0)
						{
							if (result.LostRound == 0)
							{
								CGame.WorldTour.se(entry, 6, category.Tour, k);
							}
							else
							{
								CGame.WorldTour.sd(entry, 6, category.Tour, k);
							}
						}
					}
				}
			}
		}
		// Each of the four tactic slots gets a fixed style by position, with the last slot taking
		// the default case. All four share one intensity and one placement.
		for (int m = 0; m < 4; m++)
		{
			CoachRoster.CoachTournament.TacticChoice choice = tour.TacticSlots[m];
			switch (m)
			{
			case 0:
				choice.Style = dz.dfp;
				break;
			case 1:
				choice.Style = dz.dfs;
				break;
			case 2:
				choice.Style = dz.dfi;
				break;
			default:
				choice.Style = dz.dfl;
				break;
			}
			choice.Intensity = eb.dfy;
			choice.Placement = ea.dfv;
		}
		tour.ChanceScore = player.Skill[18];
		// Incremented only after all setup is done, so the entry's Mode equals the index of this
		// tour.
		this.ActiveTourCount++;
		CGame.WorldTour.ro(entry, entry.Seed);
	}

	/// <summary>
	/// True only when the entry is human, belongs to this coach number, and the tour at the entry's
	/// Mode index carries this roster's ActiveKey as GroupKey.
	/// </summary>
	internal bool IsHumanCoached(int playerNum)
	{
		TournamentEntry entry = CGame.WorldTour.GetEntrant(playerNum);
		return entry.Human && entry.CoachNum == this.CoachNum && this.Tournaments[(int)entry.Mode].GroupKey == this.ActiveKey;
	}

	/// <summary>
	/// Linear scan that returns the first slot whose Num matches, or -1. Num is an sbyte, so only
	/// values from -128 to 127 can ever match.
	/// </summary>
	internal int FindMemberIndex(int num)
	{
		for (int i = 0; i < this.Members.Length; i++)
		{
			if ((int)this.Members[i].Num == num)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// PayFor and TravelWith are bit masks over tournament indexes. Tours whose Cash is 0 or less
	/// stop paying, and the rest share the weekly wage by ceiling division. If no tour pays, the
	/// wage is split across every active tour and, unless keepUnpaid is set, the member is
	/// released.
	/// </summary>
	internal void SettleMemberWages(int index, bool keepUnpaid = false)
	{
		bool shareAll = false;
		CoachRoster.MemberSlot member = this.Members[index];
		// Empty slots and the coach's own record (competitor 80) are never charged.
		if (member.Num < 0 || member.Num == 80)
		{
			return;
		}
		int payers = 0;
		int droppedTour = -1;
		int groupTour = -1;
		for (int i = 0; i < this.ActiveTourCount; i++)
		{
			// The check runs for every active tour, and i stays below 9, so the shifted bit fits
			// in a short.
			if ((member.PayFor & (short)(1 << i)) != 0)
			{
				if (this.Tournaments[i].Cash <= 0)
				{
					// Remembers the last broke tour this member both paid for and travelled with,
					// provided the member has an assignment. It may be restored below.
					if (member.AssignKey != -1 && (member.TravelWith & (short)(1 << i)) != 0)
					{
						droppedTour = i;
					}
					// Clears bit i in both masks; ~ inverts the single-bit mask.
					member.PayFor &= (short)~(1 << i);
					member.TravelWith &= (short)~(1 << i);
				}
				else
				{
					payers++;
				}
			}
			// Records the tour whose GroupKey equals the member's AssignKey. Without one, the
			// assignment is dropped just below.
			if (member.AssignKey == this.Tournaments[i].GroupKey)
			{
				groupTour = i;
			}
		}
		if (member.AssignKey != -1 && groupTour == -1)
		{
			member.AssignKey = -1;
		}
		if (payers == 0)
		{
			payers = this.ActiveTourCount;
			shareAll = true;
		}
		else if (droppedTour != -1)
		{
			Assert.Check(member.TravelWith == 0, string.Empty);
			member.PayFor |= (short)(1 << droppedTour);
			member.TravelWith |= (short)(1 << droppedTour);
			payers++;
		}
		// Ceiling division: a wage of 1000 over 3 payers gives (1000 + 2) / 3 = 334 per tour, so
		// the total charged can exceed the wage by up to payers - 1.
		int share = (CGame.WorldTour.Competitors[(int)member.Num].WeeklyWage + payers - 1) / payers;
		for (int j = 0; j < this.ActiveTourCount; j++)
		{
			// In share-all mode every active tour is charged, including those whose Cash is 0 or
			// less.
			if ((member.PayFor & (short)(1 << j)) != 0 || shareAll)
			{
				CGame.WorldTour.rh(this.Tournaments[j], dw.dcx, share);
			}
		}
		// The release call uses the first tournament's TourNum. It then frees the slot and lowers
		// PendingDrops.
		if (shareAll && !keepUnpaid)
		{
			CGame.WorldTour.OpenRaceMenu(Draw2.ChangeKind.SetTimer, -1, -1, this.Tournaments[0].TourNum, (int)member.Num, 0f, false);
			member.Num = -1;
			this.PendingDrops--;
		}
	}

	/// <summary>
	/// Visits all 31 slots. Empty slots and slot 80's record return immediately, and any member
	/// none of the tours can pay is released.
	/// </summary>
	internal void SettleAllWages()
	{
		for (int i = 0; i < this.Members.Length; i++)
		{
			this.SettleMemberWages(i, false);
		}
	}

	/// <summary>
	/// Static table of 7 rows by 2 columns, shared by all rosters. Values are percentages, scaled
	/// by 0.01 in GetSkillWeight.
	/// </summary>
	internal static float[][] SkillWeights = ArrayFactory.bwy<float>(7, 2);

	internal partial class CoachPlan
	{
		public CoachPlan()
		{
		}

		/// <summary>
		/// Field order here must match Load below. The two standings are written inline between the
		/// ranks and the byte fields.
		/// </summary>
		internal int Write(DataFile stream)
		{
			stream.WriteShort(this.StartWeekIndex);
			stream.WriteShort(this.GoalRank);
			stream.WriteShort(this.DropRank);
			this.BeginStanding.Write(stream);
			this.End.Write(stream);
			stream.WriteByte(this.PercentForCoach);
			stream.WriteByte(this.GoalCompet);
			stream.WriteByte(this.GoalType);
			// Result is stored as a single byte, and Load casts it back.
			stream.WriteByte((byte)this.Result);
			stream.WriteBool(this.Junior);
			return 0;
		}

		internal void Load(DataFile stream, int version)
		{
			this.StartWeekIndex = stream.ReadShort();
			this.GoalRank = stream.ReadShort();
			this.DropRank = stream.ReadShort();
			this.BeginStanding.Load(stream, version);
			this.End.Load(stream, version);
			this.PercentForCoach = stream.ReadByte();
			this.GoalCompet = stream.ReadByte();
			this.GoalType = stream.ReadByte();
			this.Result = (ei)stream.ReadByte();
			this.Junior = stream.ReadBool();
		}

		internal short StartWeekIndex;

		internal short GoalRank;

		internal short DropRank;

		/// <summary>
		/// Each plan owns two separate standing objects, written start first and then end.
		/// </summary>
		internal CoachRoster.CoachPlan.PlanStanding BeginStanding = new CoachRoster.CoachPlan.PlanStanding();

		internal CoachRoster.CoachPlan.PlanStanding End = new CoachRoster.CoachPlan.PlanStanding();

		internal byte PercentForCoach;

		internal byte GoalCompet;

		internal byte GoalType;

		internal bool Junior;

		/// <summary>
		/// Rank always has two entries. Write and Load walk Rank.Length, so changing its size
		/// changes the saved layout.
		/// </summary>
		internal class PlanStanding
		{
			public PlanStanding()
			{
				this.Rank = new short[2];
			}

			internal int Write(DataFile stream)
			{
				stream.WriteFloat(this.Reputation);
				for (int i = 0; i < this.Rank.Length; i++)
				{
					stream.WriteShort(this.Rank[i]);
				}
				stream.WriteShort(this.Week);
				return 0;
			}

			internal void Load(DataFile stream, int version)
			{
				this.Reputation = stream.ReadFloat();
				for (int i = 0; i < this.Rank.Length; i++)
				{
					this.Rank[i] = stream.ReadShort();
				}
				this.Week = stream.ReadShort();
			}

			internal float Reputation;

			internal short Week;

			internal short[] Rank;
		}
	}

	/// <summary>
	/// PayFor and TravelWith hold one bit per tournament index (bit i = Tournaments[i]). AssignKey
	/// is matched against CoachTournament.GroupKey, and -1 means no assignment.
	/// </summary>
	internal class MemberSlot
	{
		public MemberSlot()
		{
		}

		internal int Write(DataFile stream)
		{
			// Num is written as a signed byte so the empty marker -1 round-trips.
			stream.WriteSByte(this.Num);
			stream.WriteShort(this.PayFor);
			stream.WriteShort(this.TravelWith);
			stream.WriteShort(this.AssignKey);
			return 0;
		}

		internal void Load(DataFile stream, int version)
		{
			this.Num = stream.ReadSByte();
			this.PayFor = stream.ReadShort();
			this.TravelWith = stream.ReadShort();
			this.AssignKey = stream.ReadShort();
		}

		internal sbyte Num = -1;

		internal short PayFor;

		internal short TravelWith;

		internal short AssignKey;
	}

	internal partial class CoachTournament
	{
		/// <summary>
		/// HistoryGrid is MaxYear2 × 2 × 8 ints, and Matches is 2 rows of 52 weeks per year slot.
		/// Both are fully serialized, so their sizes fix the saved layout.
		/// </summary>
		public CoachTournament()
		{
			this.HistoryGrid = ArrayFactory.CreateJagged3D<int>(Draw2.MaxYear2, 2, 8);
			this.Matches = ArrayFactory.bwy<MatchResult>(2, 52 * Draw2.MaxYear2);
		}

		/// <summary>
		/// Exertion and MaxExertion both become -1, so their ratio in the energy and injury methods
		/// is 1. The two skill grids are cleared.
		/// </summary>
		internal void ResetState()
		{
			this.InjuryGravity = InjurySeverity.dgc;
			this.InjuryNum = -1;
			this.MaxExertion = (this.Exertion = -1f);
			this.PlayEfficiency = 1f;
			this.RecoveryLoad = 0f;
			ArrayFactory.Clear<short>(this.SkillGridA);
			ArrayFactory.Clear<short>(this.SkillGridB);
		}

		/// <summary>
		/// Computed as (1 - RecoveryLoad × Exertion / MaxExertion) × 0.75. RecoveryLoad 0.4,
		/// Exertion 50 and MaxExertion 100 give (1 - 0.2) × 0.75 = 0.6. Right after ResetState,
		/// RecoveryLoad is 0 and the result is 0.75.
		/// </summary>
		internal float GetEnergyFactor()
		{
			float value = 1f - this.RecoveryLoad * this.Exertion / this.MaxExertion;
			return value * 0.75f;
		}

		/// <summary>
		/// Interpolates from 1 toward PlayEfficiency by the exertion ratio, and Mathf.Lerp clamps
		/// that ratio to 0..1. PlayEfficiency 0.6 at ratio 0.5 gives 0.8.
		/// </summary>
		internal float GetInjuryEfficiency()
		{
			if (this.InjuryGravity == InjurySeverity.dgc)
			{
				return 1f;
			}
			return UnityEngine.Mathf.Lerp(1f, this.PlayEfficiency, this.Exertion / this.MaxExertion);
		}

		internal bool IsInjured()
		{
			return this.InjuryGravity != InjurySeverity.dgc;
		}

		/// <summary>
		/// Index 0 is the first count and index 1 the second. A maximum of 0 means no cap;
		/// otherwise entry needs at least one remaining.
		/// </summary>
		internal bool CanEnterTournament(bool secondTour)
		{
			int num = secondTour ? 1 : 0;
			return this.MaxTournamentThisYear[num] == 0 || this.NbTournamentLeftThisYear[num] > 0;
		}

		/// <summary>
		/// Order must mirror Load exactly. WinStreak is written as a short, which Load reads only
		/// from version 3. RestWeeks and RecoverWeeks are written as sbytes, so they must fit in
		/// -128..127.
		/// </summary>
		internal int WriteTo(DataFile stream)
		{
			stream.WriteBool(this.PartnerChanged);
			stream.WriteByte((byte)this.DoQualif);
			for (int i = 0; i < this.TournamentSlots.Length; i++)
			{
				this.TournamentSlots[i].Write(stream);
			}
			stream.WriteInt(this.TourNum);
			stream.WriteFloat(this.EnergyLevel);
			stream.WriteShort(this.SeedRank);
			stream.WriteFloat(this.ReturnEnergy);
			stream.WriteByte((byte)this.MatchTactic);
			stream.WriteSByte(this.EnergyMode);
			stream.WriteInt(this.Cash);
			// The 2D array is written row by row, with 13 ints per row.
			for (int j = 0; j < this.RoundScores.GetLength(0); j++)
			{
				for (int k = 0; k < this.RoundScores.GetLength(1); k++)
				{
					stream.WriteInt(this.RoundScores[j, k]);
				}
			}
			stream.WriteBool(this.OptionA);
			stream.WriteBool(this.OptionB);
			stream.WriteBool(this.OptionC);
			stream.WriteByte(this.PlaneClass);
			stream.WriteByte(this.HotelStar);
			stream.WriteByte(this.CourtSide);
			stream.WriteShort(this.GroupKey);
			stream.WriteShort(this.TeamRank);
			stream.WriteShort(this.ReserveSeed);
			stream.WriteShort(this.BracketSlot);
			stream.WriteShort(this.DrawIndex);
			stream.WriteFloat(this.FormRating);
			stream.WriteFloat(this.ConditionRating);
			stream.WriteInt(this.TimeoutCount);
			stream.WriteSByte(this.InjuryNum);
			stream.WriteByte((byte)this.InjuryGravity);
			stream.WriteFloat(this.Exertion);
			stream.WriteFloat(this.MaxExertion);
			stream.WriteFloat(this.RecoveryLoad);
			stream.WriteFloat(this.PlayEfficiency);
			stream.WriteBool(this.IsLive);
			stream.WriteByte((byte)this.Forfeit);
			stream.WriteSByte(this.Sponsor);
			stream.WriteSByte(this.Objective);
			stream.WriteFloat(this.SponsorValue);
			stream.WriteByte(this.NbObjective);
			stream.WriteByte(this.NbObjectiveDone);
			stream.WriteByte(this.SponsorTaxes);
			stream.WriteShort(this.SponsorNbWeek);
			stream.WriteShort(this.SponsorTotalWeek);
			stream.WriteInt(this.SponsorWage);
			stream.WriteInt(this.ObjectiveWage);
			stream.WriteFloat(this.TourStake);
			stream.WriteShort(this.GoalRank);
			stream.WriteShort(this.DropRank);
			stream.WriteShort(this.PlayerSeed);
			stream.WriteByte(this.PercentForCoach);
			stream.WriteShort(this.WinStreak);
			stream.WriteByte(this.NbWeekUnderDropRank);
			stream.WriteByte(this.GoalCompet);
			stream.WriteByte((byte)this.GoalTour);
			stream.WriteBool(this.GoalDone);
			stream.WriteShort(this.SlotA);
			stream.WriteShort(this.SlotB);
			stream.WriteShort(this.SlotC);
			stream.WriteShort(this.SlotD);
			stream.WriteFloat(this.ScoreA);
			stream.WriteFloat(this.ScoreB);
			stream.WriteFloat(this.ScoreC);
			for (int l = 0; l < this.WeekLoads.Length; l++)
			{
				stream.WriteFloat(this.WeekLoads[l]);
			}
			stream.WriteByte((byte)this.TourKind);
			for (int m = 0; m < this.TacticSlots.Length; m++)
			{
				this.TacticSlots[m].Write(stream);
			}
			stream.WriteInt(this.VisitCount);
			stream.WriteInt(this.ResultCount);
			stream.WriteFloat(this.ChanceScore);
			for (int n = 0; n < this.MaxTournamentThisYear.Length; n++)
			{
				stream.WriteInt(this.MaxTournamentThisYear[n]);
			}
			for (int num = 0; num < this.NbTournamentLeftThisYear.Length; num++)
			{
				stream.WriteInt(this.NbTournamentLeftThisYear[num]);
			}
			stream.WriteBool(this.IsSeeded);
			for (int num2 = 0; num2 < this.SkillGridA.GetLength(0); num2++)
			{
				for (int num3 = 0; num3 < this.SkillGridA.GetLength(1); num3++)
				{
					for (int num4 = 0; num4 < this.SkillGridA.GetLength(2); num4++)
					{
						for (int num5 = 0; num5 < this.SkillGridA.GetLength(3); num5++)
						{
							stream.WriteShort(this.SkillGridA[num2, num3, num4, num5]);
						}
					}
				}
			}
			for (int num6 = 0; num6 < this.SkillGridB.GetLength(0); num6++)
			{
				for (int num7 = 0; num7 < this.SkillGridB.GetLength(1); num7++)
				{
					for (int num8 = 0; num8 < this.SkillGridB.GetLength(2); num8++)
					{
						for (int num9 = 0; num9 < this.SkillGridB.GetLength(3); num9++)
						{
							stream.WriteShort(this.SkillGridB[num6, num7, num8, num9]);
						}
					}
				}
			}
			for (int num10 = 0; num10 < this.HistoryGrid.Length; num10++)
			{
				for (int num11 = 0; num11 < this.HistoryGrid[num10].Length; num11++)
				{
					for (int num12 = 0; num12 < this.HistoryGrid[num10][num11].Length; num12++)
					{
						stream.WriteInt(this.HistoryGrid[num10][num11][num12]);
					}
				}
			}
			for (int num13 = 0; num13 < this.Matches.Length; num13++)
			{
				for (int num14 = 0; num14 < this.Matches[num13].Length; num14++)
				{
					this.Matches[num13][num14].Save(stream);
				}
			}
			this.Stats.Write(stream);
			stream.WriteShort(this.LastMatchWeek);
			stream.WriteFloat(this.TargetScore);
			stream.WriteBool(this.HasTravelled);
			stream.WriteBool(this.HasRested);
			stream.WriteFloat(this.Pressure);
			stream.WriteFloat(this.Momentum);
			stream.WriteBool(this.AutoRebook);
			stream.WriteSByte(this.BonusLevel);
			stream.WriteSByte(this.BonusTier);
			stream.WriteSByte(this.BonusStep);
			stream.WriteInt(this.TargetSurfaceId);
			stream.WriteSByte((sbyte)this.RestWeeks);
			stream.WriteSByte((sbyte)this.RecoverWeeks);
			return 3;
		}

		internal void Load(DataFile stream, int version)
		{
			this.PartnerChanged = stream.ReadBool();
			this.DoQualif = (QualifMode)stream.ReadByte();
			for (int i = 0; i < this.TournamentSlots.Length; i++)
			{
				this.TournamentSlots[i].Load(stream, version);
			}
			this.TourNum = stream.ReadInt();
			this.EnergyLevel = stream.ReadFloat();
			this.SeedRank = stream.ReadShort();
			this.ReturnEnergy = stream.ReadFloat();
			this.MatchTactic = (EventFlags)stream.ReadByte();
			this.EnergyMode = stream.ReadSByte();
			this.Cash = stream.ReadInt();
			for (int j = 0; j < this.RoundScores.GetLength(0); j++)
			{
				for (int k = 0; k < this.RoundScores.GetLength(1); k++)
				{
					this.RoundScores[j, k] = stream.ReadInt();
				}
			}
			this.OptionA = stream.ReadBool();
			this.OptionB = stream.ReadBool();
			this.OptionC = stream.ReadBool();
			this.PlaneClass = stream.ReadByte();
			this.HotelStar = stream.ReadByte();
			this.CourtSide = stream.ReadByte();
			this.GroupKey = stream.ReadShort();
			this.TeamRank = stream.ReadShort();
			this.ReserveSeed = stream.ReadShort();
			this.BracketSlot = stream.ReadShort();
			this.DrawIndex = stream.ReadShort();
			this.FormRating = stream.ReadFloat();
			this.ConditionRating = stream.ReadFloat();
			this.TimeoutCount = stream.ReadInt();
			this.InjuryNum = stream.ReadSByte();
			this.InjuryGravity = (InjurySeverity)stream.ReadByte();
			this.Exertion = stream.ReadFloat();
			this.MaxExertion = stream.ReadFloat();
			this.RecoveryLoad = stream.ReadFloat();
			this.PlayEfficiency = stream.ReadFloat();
			this.IsLive = stream.ReadBool();
			this.Forfeit = (ForfeitKind)stream.ReadByte();
			this.Sponsor = stream.ReadSByte();
			this.Objective = stream.ReadSByte();
			this.SponsorValue = stream.ReadFloat();
			this.NbObjective = stream.ReadByte();
			this.NbObjectiveDone = stream.ReadByte();
			this.SponsorTaxes = stream.ReadByte();
			this.SponsorNbWeek = stream.ReadShort();
			this.SponsorTotalWeek = stream.ReadShort();
			this.SponsorWage = stream.ReadInt();
			this.ObjectiveWage = stream.ReadInt();
			this.TourStake = stream.ReadFloat();
			this.GoalRank = stream.ReadShort();
			this.DropRank = stream.ReadShort();
			this.PlayerSeed = stream.ReadShort();
			this.PercentForCoach = stream.ReadByte();
			// Data older than version 3 stored WinStreak as one unsigned byte.
			this.WinStreak = ((version >= 3) ? stream.ReadShort() : ((short)stream.ReadByte()));
			this.NbWeekUnderDropRank = stream.ReadByte();
			this.GoalCompet = stream.ReadByte();
			// Reading through sbyte sign-extends the byte, so a stored 255 comes back as -1.
			this.GoalTour = (TourType)((sbyte)stream.ReadByte());
			this.GoalDone = stream.ReadBool();
			this.SlotA = stream.ReadShort();
			this.SlotB = stream.ReadShort();
			this.SlotC = stream.ReadShort();
			this.SlotD = stream.ReadShort();
			this.ScoreA = stream.ReadFloat();
			this.ScoreB = stream.ReadFloat();
			this.ScoreC = stream.ReadFloat();
			for (int l = 0; l < this.WeekLoads.Length; l++)
			{
				this.WeekLoads[l] = stream.ReadFloat();
			}
			this.TourKind = (TourType)((sbyte)stream.ReadByte());
			for (int m = 0; m < this.TacticSlots.Length; m++)
			{
				this.TacticSlots[m].Load(stream, version);
			}
			this.VisitCount = stream.ReadInt();
			this.ResultCount = stream.ReadInt();
			this.ChanceScore = stream.ReadFloat();
			for (int n = 0; n < this.MaxTournamentThisYear.Length; n++)
			{
				this.MaxTournamentThisYear[n] = stream.ReadInt();
			}
			for (int num = 0; num < this.NbTournamentLeftThisYear.Length; num++)
			{
				this.NbTournamentLeftThisYear[num] = stream.ReadInt();
			}
			this.IsSeeded = stream.ReadBool();
			for (int num2 = 0; num2 < this.SkillGridA.GetLength(0); num2++)
			{
				for (int num3 = 0; num3 < this.SkillGridA.GetLength(1); num3++)
				{
					for (int num4 = 0; num4 < this.SkillGridA.GetLength(2); num4++)
					{
						for (int num5 = 0; num5 < this.SkillGridA.GetLength(3); num5++)
						{
							this.SkillGridA[num2, num3, num4, num5] = stream.ReadShort();
						}
					}
				}
			}
			for (int num6 = 0; num6 < this.SkillGridB.GetLength(0); num6++)
			{
				for (int num7 = 0; num7 < this.SkillGridB.GetLength(1); num7++)
				{
					for (int num8 = 0; num8 < this.SkillGridB.GetLength(2); num8++)
					{
						for (int num9 = 0; num9 < this.SkillGridB.GetLength(3); num9++)
						{
							this.SkillGridB[num6, num7, num8, num9] = stream.ReadShort();
						}
					}
				}
			}
			for (int num10 = 0; num10 < this.HistoryGrid.Length; num10++)
			{
				for (int num11 = 0; num11 < this.HistoryGrid[num10].Length; num11++)
				{
					for (int num12 = 0; num12 < this.HistoryGrid[num10][num11].Length; num12++)
					{
						this.HistoryGrid[num10][num11][num12] = stream.ReadInt();
					}
				}
			}
			for (int num13 = 0; num13 < this.Matches.Length; num13++)
			{
				for (int num14 = 0; num14 < this.Matches[num13].Length; num14++)
				{
					this.Matches[num13][num14].Load(stream, version);
				}
			}
			this.Stats.Load(stream, version);
			this.LastMatchWeek = stream.ReadShort();
			this.TargetScore = stream.ReadFloat();
			this.HasTravelled = stream.ReadBool();
			this.HasRested = stream.ReadBool();
			this.Pressure = stream.ReadFloat();
			this.Momentum = stream.ReadFloat();
			this.AutoRebook = stream.ReadBool();
			this.BonusLevel = stream.ReadSByte();
			this.BonusTier = stream.ReadSByte();
			this.BonusStep = stream.ReadSByte();
			this.TargetSurfaceId = stream.ReadInt();
			// Data older than version 2 has no rest fields. Defaults of 8 and 0 are used, the same
			// as EnterTournament's non-bhe case.
			if (version >= 2)
			{
				this.RestWeeks = stream.ReadSByte();
				this.RecoverWeeks = stream.ReadSByte();
				return;
			}
			this.RestWeeks = 8;
			this.RecoverWeeks = 0;
		}

		internal bool PartnerChanged;

		internal int TourNum;

		internal float EnergyLevel;

		internal float ReturnEnergy;

		internal short SeedRank;

		internal sbyte EnergyMode;

		internal int Cash;

		internal bool OptionA;

		internal bool OptionB;

		internal bool OptionC;

		internal byte PlaneClass;

		internal byte HotelStar;

		internal byte CourtSide;

		internal short GroupKey;

		internal short TeamRank;

		internal short ReserveSeed;

		internal short BracketSlot;

		internal short DrawIndex;

		internal float FormRating;

		internal float ConditionRating;

		internal int TimeoutCount;

		internal sbyte InjuryNum;

		internal float Exertion;

		internal float MaxExertion;

		internal float RecoveryLoad;

		internal float PlayEfficiency;

		internal bool IsLive;

		internal sbyte Sponsor;

		internal sbyte Objective;

		internal float SponsorValue;

		internal byte NbObjective;

		internal byte NbObjectiveDone;

		internal byte SponsorTaxes;

		internal short SponsorNbWeek;

		internal short SponsorTotalWeek;

		internal int SponsorWage;

		internal int ObjectiveWage;

		internal float TourStake;

		internal short GoalRank;

		internal short DropRank;

		internal short PlayerSeed;

		internal short WinStreak;

		internal byte PercentForCoach;

		internal byte NbWeekUnderDropRank;

		internal byte GoalCompet;

		internal bool GoalDone;

		internal short SlotA;

		internal short SlotB;

		internal short SlotC;

		internal short SlotD;

		internal float ScoreA;

		internal float ScoreB;

		internal float ScoreC;

		internal int VisitCount;

		internal int ResultCount;

		internal float ChanceScore;

		internal bool IsSeeded;

		internal int[][][] HistoryGrid;

		internal MatchResult[][] Matches;

		internal short LastMatchWeek;

		internal float TargetScore;

		internal bool HasTravelled;

		internal bool HasRested;

		internal float Pressure;

		internal float Momentum;

		internal bool AutoRebook;

		internal sbyte BonusLevel;

		internal sbyte BonusTier;

		internal sbyte BonusStep;

		internal int TargetSurfaceId;

		internal int RestWeeks;

		internal int RecoverWeeks;

		/// <summary>
		/// Fifty-three slots. Tournament -1 marks a slot as unused.
		/// </summary>
		internal CoachRoster.CoachTournament.TournamentSlot[] TournamentSlots = ArrayFactory.bwx<CoachRoster.CoachTournament.TournamentSlot>(53);

		/// <summary>
		/// 3 + MaxYear2 rows of 13 ints. EnterTournament clears it.
		/// </summary>
		internal int[,] RoundScores = new int[3 + Draw2.MaxYear2, 13];

		/// <summary>
		/// Forty-two loads, written and read in index order.
		/// </summary>
		internal float[] WeekLoads = new float[42];

		internal CoachRoster.CoachTournament.TacticChoice[] TacticSlots = ArrayFactory.bwx<CoachRoster.CoachTournament.TacticChoice>(4);

		internal int[] MaxTournamentThisYear = new int[2];

		internal int[] NbTournamentLeftThisYear = new int[2];

		/// <summary>
		/// Grids of 2×2×3×24 = 288 and 2×2×11×7 = 308 shorts. ResetState clears both.
		/// </summary>
		internal short[,,,] SkillGridA = new short[2, 2, 3, 24];

		internal short[,,,] SkillGridB = new short[2, 2, 11, 7];

		internal CoachRoster.CoachTournament.MatchStatistics Stats = new CoachRoster.CoachTournament.MatchStatistics();

		internal class TournamentSlot
		{
			public TournamentSlot()
			{
			}

			internal int Write(DataFile stream)
			{
				// Three fields in order: tournament id, withdrawn flag and paid flag.
				stream.WriteShort(this.Tournament);
				stream.WriteBool(this.IsWithdrawn);
				stream.WriteBool(this.IsPaid);
				return 0;
			}

			internal void Load(DataFile stream, int version)
			{
				this.Tournament = stream.ReadShort();
				this.IsWithdrawn = stream.ReadBool();
				this.IsPaid = stream.ReadBool();
			}

			/// <summary>
			/// Returns the slot to the unused state with id -1 and both flags false.
			/// </summary>
			internal void Reset()
			{
				this.Tournament = -1;
				this.IsWithdrawn = (this.IsPaid = false);
			}

			internal void CopyFrom(CoachRoster.CoachTournament.TournamentSlot source)
			{
				this.Tournament = source.Tournament;
				this.IsWithdrawn = source.IsWithdrawn;
				this.IsPaid = source.IsPaid;
			}

			internal short Tournament;

			internal bool IsWithdrawn;

			internal bool IsPaid;
		}

		/// <summary>
		/// Level, Tiredness and Female are inherited by MatchStatistics, which saves them from data
		/// version 1.
		/// </summary>
		internal class TrainingProfile
		{
			public TrainingProfile()
			{
			}

			internal sbyte Level;

			internal byte Tiredness;

			internal bool Female;
		}

		internal partial class MatchStatistics : CoachRoster.CoachTournament.TrainingProfile
		{
			/// <summary>
			/// StatTable is 7 rows by 6 columns. Columns come in pairs by side: count at side, out
			/// at side + 2 and Wr at side + 4.
			/// </summary>
			public MatchStatistics()
			{
				this.StatTable = ArrayFactory.bwy<int>(7, 6);
				this.Dist = new int[2];
				this.Ace = new int[2];
			}

			/// <summary>
			/// Writes the stat tables, then the scales, then the inherited profile. Returns 1, the
			/// version from which Load reads that profile.
			/// </summary>
			internal int Write(DataFile stream)
			{
				for (int i = 0; i < this.StatTable.Length; i++)
				{
					for (int j = 0; j < this.StatTable[i].Length; j++)
					{
						stream.WriteInt(this.StatTable[i][j]);
					}
				}
				for (int k = 0; k < this.Dist.Length; k++)
				{
					stream.WriteInt(this.Dist[k]);
				}
				for (int l = 0; l < this.Ace.Length; l++)
				{
					stream.WriteInt(this.Ace[l]);
				}
				stream.WriteFloat(this.BallDiffScale);
				stream.WriteFloat(this.PrecisionScale);
				stream.WriteInt(this.RallyCount);
				stream.WriteBool(this.UseTiredness);
				stream.WriteSByte(this.Level);
				stream.WriteByte(this.Tiredness);
				stream.WriteByte((byte)this.Soul);
				stream.WriteBool(this.Female);
				stream.WriteByte((byte)this.AutoPos);
				return 1;
			}

			internal void Load(DataFile stream, int version)
			{
				for (int i = 0; i < this.StatTable.Length; i++)
				{
					for (int j = 0; j < this.StatTable[i].Length; j++)
					{
						this.StatTable[i][j] = stream.ReadInt();
					}
				}
				for (int k = 0; k < this.Dist.Length; k++)
				{
					this.Dist[k] = stream.ReadInt();
				}
				for (int l = 0; l < this.Ace.Length; l++)
				{
					this.Ace[l] = stream.ReadInt();
				}
				this.BallDiffScale = stream.ReadFloat();
				this.PrecisionScale = stream.ReadFloat();
				this.RallyCount = stream.ReadInt();
				this.UseTiredness = stream.ReadBool();
				// Before version 1 the profile was not stored, so fixed defaults are used and
				// Female follows the current tour.
				if (version >= 1)
				{
					this.Level = stream.ReadSByte();
					this.Tiredness = stream.ReadByte();
					this.Soul = (PlayerRole)stream.ReadByte();
					this.Female = stream.ReadBool();
					this.AutoPos = (AutoPosKind)stream.ReadByte();
					return;
				}
				this.Level = 2;
				this.Tiredness = 0;
				this.Soul = PlayerRole.djw;
				this.Female = CGame.WorldTour.m_WTA;
				this.AutoPos = AutoPosKind.djs;
			}

			/// <summary>
			/// Reads only side column 1 (columns 1, 3 and 5) from settings. Dist is stored as an
			/// int times 100, so 12.345 becomes 1234.
			/// </summary>
			internal void Load(string section)
			{
				for (int i = 0; i < Player.ehm.Length; i++)
				{
					string str = "ST_" + Player.ehm[i];
					string name = str + "Out";
					string name2 = str + "Wr";
					this.StatTable[i][1] = Helpers.Settings.GetInt(section, str, 0, true);
					this.StatTable[i][3] = Helpers.Settings.GetInt(section, name, 0, true);
					this.StatTable[i][5] = Helpers.Settings.GetInt(section, name2, 0, true);
				}
				this.Dist[1] = (int)(Helpers.Settings.GetFloat(section, "ST_Dist", 0f) * 100f);
				this.Ace[1] = Helpers.Settings.GetInt(section, "ST_Ace", 0, true);
				// Soul is clamped to 1 or 2. For a Soul up to djw, Level comes from Preview plus
				// one; otherwise Level and SubLevel are read directly.
				this.Soul = (PlayerRole)((byte)UnityEngine.Mathf.Clamp(Helpers.Settings.GetInt(section, "Soul", 2, true), 1, 2));
				if (this.Soul <= PlayerRole.djw)
				{
					this.Level = (sbyte)(Helpers.Settings.GetInt(section, "Preview", 1, true) + 1);
					this.Tiredness = 0;
					this.AutoPos = (AutoPosKind)UnityEngine.Mathf.Clamp(Helpers.Settings.GetInt(section, "AutoPos", 2, true), 0, 2);
				}
				else
				{
					this.Level = (sbyte)UnityEngine.Mathf.Clamp(Helpers.Settings.GetInt(section, "Level", 4, true), 0, 5);
					this.SetSubLevel(Helpers.Settings.GetFloat(section, "SubLevel", 10f));
				}
				this.UseTiredness = Helpers.Settings.GetBool(section, "Tiredness", true);
				// Both scales have a floor of 0.01, so they are never zero or negative.
				this.BallDiffScale = UnityEngine.Mathf.Max(0.01f, (float)Helpers.Settings.GetDouble(section, "BallDiffScale", 1.0, true));
				this.PrecisionScale = UnityEngine.Mathf.Max(0.01f, (float)Helpers.Settings.GetDouble(section, "PrecisionScale", 1.0, true));
				// Re-clamps Level for the Preview path too: Preview 7 gives 8, which clamps to 5.
				this.Level = (sbyte)UnityEngine.Mathf.Clamp((int)this.Level, 0, 5);
				this.Female = Helpers.Settings.GetBool(section, "Female", false);
			}

			internal void SetSubLevel(float subLevel)
			{
				// The sublevel is clamped to 0..10 and maps inversely onto 0..250 with rounding:
				// 10 gives 0, 4 gives 150, and 0 gives 250.
				this.Tiredness = (byte)(250f * (1f - 0.1f * UnityEngine.Mathf.Clamp(subLevel, 0f, 10f)) + 0.5f);
			}

			internal int GetSubLevel()
			{
				// Integer division truncates: Tiredness 150 gives 10 - 6 = 4, but 149 gives 10 -
				// 1490 / 250 = 10 - 5 = 5.
				return 10 - (int)this.Tiredness * 10 / 250;
			}

			internal void SaveStats(string section, ed side, bool statsOnly = false)
			{
				// Totals is static, so every instance shares this one accumulator.
				ArrayFactory.bxh<int>(CoachRoster.CoachTournament.MatchStatistics.Totals);
				for (int i = 0; i < Player.ehm.Length; i++)
				{
					// For side bas, no per-stat or total keys are written. Each percentage comes
					// from bgh with (count - out, count).
					if (side != ed.bas)
					{
						string str = "ST_" + Player.ehm[i];
						string name = str + "Out";
						string name2 = str + "%";
						string name3 = str + "Wr";
						Helpers.Settings.SetDouble(section, MenuSystem.Identity(str), (double)this.StatTable[i][(int)side]);
						Helpers.Settings.SetDouble(section, MenuSystem.Identity(name), (double)this.StatTable[i][(int)side + 2]);
						Helpers.Settings.SetDouble(section, MenuSystem.Identity(name3), (double)this.StatTable[i][(int)side + 4]);
						Helpers.Settings.SetDouble(section, MenuSystem.Identity(name2), (double)Player.bgh(this.StatTable[i][(int)side] - this.StatTable[i][(int)side + 2], this.StatTable[i][(int)side]));
						CoachRoster.CoachTournament.MatchStatistics.Totals[1] += this.StatTable[i][(int)side];
						// Row 5 counts toward the total but not toward the total out.
						if (i != 5)
						{
							CoachRoster.CoachTournament.MatchStatistics.Totals[2] += this.StatTable[i][(int)side + 2];
						}
						CoachRoster.CoachTournament.MatchStatistics.Totals[3] += this.StatTable[i][(int)side + 4];
					}
				}
				if (side != ed.bas)
				{
					Helpers.Settings.SetDouble(section, "ST_Total", (double)CoachRoster.CoachTournament.MatchStatistics.Totals[1]);
					Helpers.Settings.SetDouble(section, "ST_TotalOut", (double)CoachRoster.CoachTournament.MatchStatistics.Totals[2]);
					Helpers.Settings.SetDouble(section, "ST_Total%", (double)Player.bgh(CoachRoster.CoachTournament.MatchStatistics.Totals[1] - CoachRoster.CoachTournament.MatchStatistics.Totals[2], CoachRoster.CoachTournament.MatchStatistics.Totals[1]));
					Helpers.Settings.SetDouble(section, "ST_TotalWr", (double)CoachRoster.CoachTournament.MatchStatistics.Totals[3]);
					Helpers.Settings.SetDouble(section, "ST_Dist", (double)((float)this.Dist[(int)side] / 100f));
					Helpers.Settings.SetDouble(section, "ST_Ace", (double)this.Ace[(int)side]);
					// The double-fault key reuses row 6's out column.
					Helpers.Settings.SetDouble(section, "ST_DoubleFault", (double)this.StatTable[6][(int)side + 2]);
				}
				if (!statsOnly)
				{
					Helpers.Settings.SetDouble(section, "Soul", (double)((byte)this.Soul));
					Helpers.Settings.SetBool(section, "Female", this.Female);
					// For a Soul up to djw, Preview is written as Level - 1, mirroring Load's + 1,
					// and Level and SubLevel are copied from the "WT_Sav" keys. Otherwise SubLevel
					// is rebuilt from Tiredness: 150 gives (1 - 0.6) × 10 = 4.
					if (this.Soul <= PlayerRole.djw)
					{
						Helpers.Settings.SetDouble(section, "Preview", (double)(this.Level - 1));
						Helpers.Settings.SetDouble(section, "Level", (double)Helpers.Settings.GetInt("WT_Sav", "Diff", 3, true));
						Helpers.Settings.SetDouble(section, "SubLevel", (double)Helpers.Settings.GetInt("WT_Sav", "SubDiff", 10, true));
						Helpers.Settings.SetDouble(section, "BallDiffScale", (double)this.BallDiffScale);
						Helpers.Settings.SetDouble(section, "PrecisionScale", (double)this.PrecisionScale);
					}
					else
					{
						Helpers.Settings.SetDouble(section, "Level", (double)this.Level);
						Helpers.Settings.SetDouble(section, "SubLevel", (double)((1f - (float)this.Tiredness / 250f) * 10f));
						// A scale of 0 is saved as 1.
						Helpers.Settings.SetDouble(section, "BallDiffScale", (double)((this.BallDiffScale != 0f) ? this.BallDiffScale : 1f));
						Helpers.Settings.SetDouble(section, "PrecisionScale", (double)((this.PrecisionScale != 0f) ? this.PrecisionScale : 1f));
					}
					Helpers.Settings.SetDouble(section, "AutoPos", (double)this.AutoPos);
					Helpers.Settings.SetBool(section, "Tiredness", this.UseTiredness);
				}
				if (side != ed.bas)
				{
					// The same distance is also saved scaled by 1.09.
					Helpers.Settings.SetDouble(section, "ST_DistUS", (double)((float)this.Dist[(int)side] * 1.09f / 100f));
				}
			}

			internal float BallDiffScale;

			internal float PrecisionScale;

			internal int RallyCount;

			internal bool UseTiredness;

			internal int[][] StatTable;

			internal int[] Dist;

			internal int[] Ace;

			/// <summary>
			/// Scratch sums indexed 1 to 3 by SaveStats.
			/// </summary>
			private static readonly int[] Totals = new int[4];
		}

		internal partial class TacticChoice
		{
			public TacticChoice()
			{
			}

			/// <summary>
			/// The byte order is Style, Placement, Intensity, and Load reads the same order.
			/// </summary>
			internal int Write(DataFile stream)
			{
				stream.WriteByte((byte)this.Style);
				stream.WriteByte((byte)this.Placement);
				stream.WriteByte((byte)this.Intensity);
				return 0;
			}

			internal void Load(DataFile stream, int version)
			{
				this.Style = (dz)stream.ReadByte();
				this.Placement = (ea)stream.ReadByte();
				this.Intensity = (eb)stream.ReadByte();
			}
		}
	}
}
