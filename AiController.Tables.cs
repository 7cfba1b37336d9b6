internal partial class AiController : BoneChain {
    /// <summary>
    /// Runs once, before the first use of AiController, and fills every static table the class
    /// reads. Several assignments read earlier ones: SpeedRange uses MinSpeed, the hash tables use
    /// AnimNames, and MinRange through MinDistance chain from BaseDistance. Moving a line above the
    /// one it reads would make it see that field's default value instead.
    /// </summary>
    static AiController() {
        ActionSurfaces = new SurfaceKind[]{SurfaceKind.wh, SurfaceKind.wh, SurfaceKind.wh, SurfaceKind.wi, SurfaceKind.wi, SurfaceKind.wi, SurfaceKind.wm, SurfaceKind.wm, SurfaceKind.wl, SurfaceKind.wj, SurfaceKind.wk, SurfaceKind.wh};
        ActionSurfaceCodes = new ShotCode[]{ShotCode.eci, ShotCode.eci, ShotCode.eci, ShotCode.xi, ShotCode.xi, ShotCode.xi, ShotCode.xl, ShotCode.xl, ShotCode.ecj, ShotCode.xo, ShotCode.xp, ShotCode.eci, ShotCode.eck};
        // Seven names, the same count as ShotClipGroups and fps further down.
        ShotNames = new string[]{"Forehand", "Backhand", "VolleyFH", "VolleyBH", "Service", "Smash", "Form"};
        ForehandPosition = new FixedVector((Scalar)0, (Scalar)50, (Scalar)0);
        // The y component reads CourtScene.ReferenceSpeed, so CourtScene's static initialization
        // runs before this assignment completes. Unlike ForehandPosition's literal 50, this value
        // is not fixed here.
        BackhandPosition = new FixedVector((Scalar)0, 70 + CourtScene.ReferenceSpeed, (Scalar)0);
        Anchor2 = new FixedVector((Scalar)(-10), (Scalar)4, (Scalar)0);
        // BaseCosts and CostScales each hold nine ints, the count shared by the per-shot tables
        // further down, such as ShotFrames, ShotChances, Recoil and PowerThresholds. Entries
        // written as LargeStep or BaseHeight take those constants' values at this moment.
        BaseCosts = new int[]{LargeStep, LargeStep, BaseHeight, 100, 50, 50, 200, 125, 225};
        CostScales = new int[]{200, 175, BaseHeight, 100, 50, LargeStep, 200, 125, 200};
        ForehandPower = Tuning.Percent(LargeStep);
        SweetSpotGain = Tuning.Percent(5);
        ServePower = Tuning.Percent(100);
        ReferenceSpeed = Tuning.Percent(100);
        Guard = Tuning.Percent(85);
        // RecentShots and ReactionTimers further down are both sized by SmallStep and are only
        // allocated here; ReactionTimers starts with every entry zero.
        RecentShots = new Scalar[SmallStep];
        // Sized 43, one more than each 42-entry stroke mask below; it is only allocated here.
        AnimationWeights = new Scalar[43];
        // Forty-two factors laid out as fourteen rows of three. The first three rows open with
        // Tuning.Percent(HandIndex) rather than 1, and the lower rows are mostly 0.
        // BackhandStrokeMask and VolleyStrokeMask use the same fourteen-by-three layout.
        ForehandStrokeMask = new Scalar[]{
            Tuning.Percent(HandIndex), (Scalar)1, (Scalar)1,
            Tuning.Percent(HandIndex), (Scalar)1, (Scalar)1,
            Tuning.Percent(HandIndex), (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)0, (Scalar)0, (Scalar)1,
            (Scalar)0, (Scalar)0, (Scalar)1,
            (Scalar)0, (Scalar)0, (Scalar)0,
            (Scalar)1, (Scalar)0, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)0,
            (Scalar)0, (Scalar)0, (Scalar)0,
            (Scalar)0, (Scalar)0, (Scalar)0};
        // Uses Tuning.Percent(50) for its partial weights and zeroes the third row. It spreads
        // half weights over rows seven to twelve, except row nine, which is all zero.
        BackhandStrokeMask = new Scalar[]{
            Tuning.Percent(50), (Scalar)1, (Scalar)1,
            Tuning.Percent(50), (Scalar)1, (Scalar)1,
            (Scalar)0, (Scalar)0, (Scalar)0,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)0, Tuning.Percent(50), (Scalar)0,
            Tuning.Percent(50), Tuning.Percent(50), (Scalar)1,
            (Scalar)0, (Scalar)0, (Scalar)0,
            Tuning.Percent(50), (Scalar)0, (Scalar)0,
            Tuning.Percent(50), Tuning.Percent(50), Tuning.Percent(50),
            Tuning.Percent(50), Tuning.Percent(50), (Scalar)0,
            (Scalar)0, (Scalar)0, (Scalar)0,
            (Scalar)0, (Scalar)0, (Scalar)0};
        // Holds only whole 0 or 1 values apart from the first two rows, and gives full weight to
        // rows three through seven.
        VolleyStrokeMask = new Scalar[]{
            Tuning.Percent(50), (Scalar)1, (Scalar)1,
            Tuning.Percent(50), (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)1, (Scalar)1,
            (Scalar)1, (Scalar)0, (Scalar)1,
            (Scalar)0, (Scalar)0, (Scalar)0,
            (Scalar)0, (Scalar)0, (Scalar)0,
            (Scalar)1, (Scalar)0, (Scalar)0,
            (Scalar)1, (Scalar)0, (Scalar)0,
            (Scalar)0, (Scalar)0, (Scalar)0,
            (Scalar)0, (Scalar)0, (Scalar)0};
        // Owner and DefaultShotSettings, set further down, are two separate ShotSettings
        // instances, so changing one leaves the other as built.
        Owner = new ShotSettings();
        LastProbe = UnityEngine.Vector3.zero;
        // Twelve names: ten shot types followed by the "--Max--" and "None" markers at indices 10
        // and 11.
        ShotTypeNames = new string[]{"ShortStrike", "Normal", "TopSpin", "ShortAcceleration", "Acceleration", "AttackLob", "DropShot", "Slice", "DefenseLob", "SafeStrike", "--Max--", "None"};
        // Ten mappings: buttons 1, 2 and 3 each paired with axis 0, -1 and 1 in that order, then
        // button 0 with axis 2. CourtDirectionOffsets, Costs and fqw further down also hold ten
        // entries, grouped in threes with one trailing entry.
        ButtonAxisMappings = new ButtonMapping[]{
            new ButtonMapping(){Button = 1, Axe = 0},
            new ButtonMapping(){Button = 1, Axe = -1},
            new ButtonMapping(){Button = 1, Axe = 1},
            new ButtonMapping(){Button = 2, Axe = 0},
            new ButtonMapping(){Button = 2, Axe = -1},
            new ButtonMapping(){Button = 2, Axe = 1},
            new ButtonMapping(){Button = 3, Axe = 0},
            new ButtonMapping(){Button = 3, Axe = -1},
            new ButtonMapping(){Button = 3, Axe = 1},
            new ButtonMapping(){Button = 0, Axe = 2}};
        // Eleven rows of three numbers, kept as text rather than as numeric values.
        // ReturnLocalPositions below repeats these rows exactly except at index 9.
        ServeLocalPositions = new string[][]{
            new string[]{"-65.7803", "-34.6453", "131.73"},
            new string[]{"-44.5788", "-17.8224", "99.9885"},
            new string[]{"-65.0118", "-31.2201", "100.098"},
            new string[]{"42.4627", "-49.0964", "114.626"},
            new string[]{"24.263", "-60.2925", "101.994"},
            new string[]{"46.1488", "-41.8517", "96.7927"},
            new string[]{"-1.04392", "12.3253", "248.186"},
            new string[]{"42.3808", "14.7707", "236.759"},
            new string[]{"-11.0298", "11.3529", "248.402"},
            new string[]{"-80.7914", "-17.2079", "102.715"},
            new string[]{"61.9981", "-29.1293", "83.9115"}};
        // Eleven direction rows, each of length 1 to within about 0.0001. ReturnLocalDirections
        // below differs from this table only at index 9.
        ServeLocalDirections = new string[][]{
            new string[]{"-0.961159", "-0.0204926", "0.275238"},
            new string[]{"-0.980362", "-0.0191536", "0.196266"},
            new string[]{"-0.99181", "0.0531197", "0.116158"},
            new string[]{"0.931271", "-0.0514946", "0.360672"},
            new string[]{"0.996029", "0.00434113", "0.0889435"},
            new string[]{"0.963271", "0.0155144", "0.268081"},
            new string[]{"0.195465", "-0.0546627", "0.979187"},
            new string[]{"0.0566559", "0.0160561", "0.99826"},
            new string[]{"0.436414", "0.0193796", "0.899536"},
            new string[]{"-0.995956", "-0.0708599", "0.0552521"},
            new string[]{"0.997765", "0.00580597", "0.0665436"}};
        // Matches ServeLocalPositions except at index 9; both tables keep eleven rows, so their
        // indices stay aligned.
        ReturnLocalPositions = new string[][]{
            new string[]{"-65.7803", "-34.6453", "131.73"},
            new string[]{"-44.5788", "-17.8224", "99.9885"},
            new string[]{"-65.0118", "-31.2201", "100.098"},
            new string[]{"42.4627", "-49.0964", "114.626"},
            new string[]{"24.263", "-60.2925", "101.994"},
            new string[]{"46.1488", "-41.8517", "96.7927"},
            new string[]{"-1.04392", "12.3253", "248.186"},
            new string[]{"42.3808", "14.7707", "236.759"},
            new string[]{"-11.0298", "11.3529", "248.402"},
            new string[]{"-82.8796", "-9.50742", "103.421"},
            new string[]{"61.9981", "-29.1293", "83.9115"}};
        ReturnLocalDirections = new string[][]{
            new string[]{"-0.961159", "-0.0204926", "0.275238"},
            new string[]{"-0.980362", "-0.0191536", "0.196266"},
            new string[]{"-0.99181", "0.0531197", "0.116158"},
            new string[]{"0.931271", "-0.0514946", "0.360672"},
            new string[]{"0.996029", "0.00434113", "0.0889435"},
            new string[]{"0.963271", "0.0155144", "0.268081"},
            new string[]{"0.195465", "-0.0546627", "0.979187"},
            new string[]{"0.0566559", "0.0160561", "0.99826"},
            new string[]{"0.436414", "0.0193796", "0.899536"},
            new string[]{"-0.991364", "0.0716486", "0.109856"},
            new string[]{"0.997765", "0.00580597", "0.0665436"}};
        // Fifty-four state names, a count the assertion below enforces. Indices 0 to 10 hold the
        // basic strokes and 11 to 21 their "_Acc" versions. Those run eleven apart, so the nulls
        // at 13, 16 and 19 sit where Forehand-Slice, Backhand-Slice and Service would have an
        // accelerated form. Waiting, movement, reaction, judge and crowd states follow.
        AnimNames = new string[]{
            "Forehand", "Forehand-2H", "Forehand-Slice", "Backhand-1H", "Backhand-2H", "Backhand-Slice",
            "Smash", "SmashBH", "Service", "VolleyFH", "VolleyBH",
            "Forehand_Acc", "Forehand-2H_Acc", null, "Backhand-1H_Acc", "Backhand-2H_Acc", null,
            "Smash_Acc", "SmashBH_Acc", null, "VolleyFH_Acc", "VolleyBH_Acc",
            "Waiting", "ServiceWaiting", "ReturnWaiting", "ReturnWaiting&FlipR",
            "MoveLeft", "MoveRight", "MoveForward", "MoveBackward", "Idle",
            "ThrowRacquet", "HitRacket", "Stupid", "Applause", "RagingFist", "CheerFist", "CheerJump", "Sorry", "Victory", "VictoryGreat",
            "JudgeDown", "JudgeGoDown", "JudgeGoUp", "JudgeIn", "JudgeOutLeft", "JudgeOutRight",
            "JudgeChairGoDown", "JudgeChairGoUp", "JudgeChairIn", "JudgeChairOutLeft", "JudgeChairOutRight",
            "CrowdApplause", "CrowdIdle"};
        // Forty-one entries whose order follows AnimNames from index 0 to 40, through
        // "VictoryGreat"; the judge and crowd names have no entry here. The accelerated slots 11
        // to 21 all share fy.eft with no animation name, and several later entries also leave
        // AnimationName null.
        AnimInfo = new ShotAnimation[]{
            new ShotAnimation(){bsl = global::fy.eey, AnimationName = "MaxForehand"},
            new ShotAnimation(){bsl = global::fy.eey, AnimationName = "MaxForehand_2H"},
            new ShotAnimation(){bsl = global::fy.efb, AnimationName = "MaxForehand_Slice"},
            new ShotAnimation(){bsl = global::fy.eez, AnimationName = "MaxBackhand"},
            new ShotAnimation(){bsl = global::fy.eez, AnimationName = "MaxBackhand_2H"},
            new ShotAnimation(){bsl = global::fy.efa, AnimationName = "MaxBackhand_Slice"},
            new ShotAnimation(){bsl = global::fy.eff, AnimationName = "MaxSmashFH"},
            new ShotAnimation(){bsl = global::fy.efg, AnimationName = "MaxSmashBH"},
            new ShotAnimation(){bsl = global::fy.eex, AnimationName = "MaxServe"},
            new ShotAnimation(){bsl = global::fy.efd, AnimationName = "MaxVolleyFH"},
            new ShotAnimation(){bsl = global::fy.efe, AnimationName = "MaxVolleyBH"},
            new ShotAnimation(){bsl = global::fy.eft, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.eft, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.eft, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.eft, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.eft, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.eft, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.eft, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.eft, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.eft, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.eft, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.eft, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efh, AnimationName = "MaxIdle"},
            new ShotAnimation(){bsl = global::fy.eex, AnimationName = "MaxServe"},
            new ShotAnimation(){bsl = global::fy.efc, AnimationName = "MaxReturn"},
            new ShotAnimation(){bsl = global::fy.efc, AnimationName = "MaxReturn"},
            new ShotAnimation(){bsl = global::fy.efh, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efh, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efh, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efh, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efh, AnimationName = "MaxIdle"},
            new ShotAnimation(){bsl = global::fy.efi, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efj, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efk, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efl, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efm, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efn, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efo, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efp, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efq, AnimationName = null},
            new ShotAnimation(){bsl = global::fy.efr, AnimationName = null}};
        // Allocated with 41 slots, the same count as AnimInfo; the inner lists are not created
        // here.
        AnimLists = new CAnimList[41][];
        // AnimHashes, LayerHashes and SpeedHashes are all sized from AnimNames.Length, so index i
        // in each refers to AnimNames[i].
        AnimHashes = new int[AnimNames.Length];
        // The loop below fills row 0 with Base-layer hashes and row 1 with Legs-layer hashes.
        LayerHashes = ArrayFactory.bwy<int>(2, AnimNames.Length);
        // Guards the 54-entry layout: adding or removing a name without updating this count trips
        // the check.
        Assert.Check(AnimNames.Length == 54, string.Empty);
        for (int i = 0; i < AnimNames.Length; i++) {
            // Each hash is computed once here, so later code can compare integers instead of
            // hashing strings each time.
            AnimHashes[i] = UnityEngine.Animator.StringToHash(AnimNames[i]);
            // The "Layer.State" form is Unity's full-path naming for a state inside a given layer.
            // For the null names, the concatenation yields just the layer prefix.
            LayerHashes[0][i] = UnityEngine.Animator.StringToHash("Base." + AnimNames[i]);
            LayerHashes[1][i] = UnityEngine.Animator.StringToHash("Legs." + AnimNames[i]);
        }
        SpeedHashes = new int[AnimNames.Length];
        for (int i = 0; i < SpeedHashes.Length; i++) {
            // Each state gets a matching "Speed" + name hash, alongside the bare "Speed" hash
            // below.
            SpeedHashes[i] = UnityEngine.Animator.StringToHash("Speed" + AnimNames[i]);
        }
        SpeedHash = UnityEngine.Animator.StringToHash("Speed");
        // Twenty-one bones. ParentIndex takes only 0, 1 or 2, Weight stays between 0 and 1, and
        // only the two clavicles set IsPivot.
        BoneOverrides = new BoneSetting[]{
            new BoneSetting(){BoneName = "Base", ParentIndex = 2, Weight = 1f},
            new BoneSetting(){BoneName = "Pelvis", ParentIndex = 0, Weight = 0f},
            new BoneSetting(){BoneName = "HandL", ParentIndex = 0, Weight = 0.5f},
            new BoneSetting(){BoneName = "HandR", ParentIndex = 0, Weight = 0.5f},
            new BoneSetting(){BoneName = "Racket", ParentIndex = 1, Weight = 0f},
            new BoneSetting(){BoneName = "RacketMesh", ParentIndex = 2, Weight = 0f},
            new BoneSetting(){BoneName = "RacketVisible", ParentIndex = 2, Weight = 0f},
            new BoneSetting(){BoneName = "Neck", ParentIndex = 0, Weight = 0.8f},
            new BoneSetting(){BoneName = "Head", ParentIndex = 0, Weight = 0.4f},
            new BoneSetting(){BoneName = "Finger0L", ParentIndex = 0, Weight = 0.5f},
            new BoneSetting(){BoneName = "Finger1L", ParentIndex = 0, Weight = 0.5f},
            new BoneSetting(){BoneName = "Finger0R", ParentIndex = 0, Weight = 0.5f},
            new BoneSetting(){BoneName = "Finger1R", ParentIndex = 0, Weight = 0.5f},
            new BoneSetting(){BoneName = "FootL", ParentIndex = 1, Weight = 0.5f},
            new BoneSetting(){BoneName = "FootR", ParentIndex = 1, Weight = 0.5f},
            new BoneSetting(){BoneName = "ToeL", ParentIndex = 1, Weight = 0.5f},
            new BoneSetting(){BoneName = "ToeR", ParentIndex = 1, Weight = 0.5f},
            new BoneSetting(){BoneName = "UpperArmL", ParentIndex = 0, Weight = 0f},
            new BoneSetting(){BoneName = "UpperArmR", ParentIndex = 0, Weight = 0f},
            new BoneSetting(){BoneName = "ClavicleL", ParentIndex = 2, Weight = 0f, IsPivot = true},
            new BoneSetting(){BoneName = "ClavicleR", ParentIndex = 2, Weight = 0f, IsPivot = true}};
        // Seven groups of two or three clips, matching the seven ShotNames and the seven fps
        // values. Every one of the six clips in ShotClips further down also appears in these
        // groups.
        ShotClipGroups = new AnimationClip2[][]{
            new AnimationClip2[]{AnimationClip2.dxp, AnimationClip2.dxq, AnimationClip2.dxr},
            new AnimationClip2[]{AnimationClip2.dxs, AnimationClip2.dxt, AnimationClip2.dxu},
            new AnimationClip2[]{AnimationClip2.dyd, AnimationClip2.dyf},
            new AnimationClip2[]{AnimationClip2.dye, AnimationClip2.dyf},
            new AnimationClip2[]{AnimationClip2.dxv, AnimationClip2.dxw, AnimationClip2.dxx},
            new AnimationClip2[]{AnimationClip2.xl, AnimationClip2.dyf},
            new AnimationClip2[]{AnimationClip2.dyh, AnimationClip2.dyj, AnimationClip2.dyi}};
        fps = new float[]{3f, 3f, 1.5f, 1.5f, 3f, 1.5f, 1.5f};
        MinSpeed = Tuning.Percent(5);
        // Defined as an offset from MinSpeed, so MinSpeed + SpeedRange comes back to
        // Tuning.Percent(25) whatever MinSpeed is; this line must stay after MinSpeed.
        SpeedRange = Tuning.Percent(25) - MinSpeed;
        // The forehand curve falls from Percent(120) to Percent(25), the backhand curve ends at
        // Percent(300), and the smash curve dips to Percent(70) before climbing to Percent(85).
        // StepsD and each Sweeps and Gains2 row also have seven entries.
        ForehandSpeedCurve = new Scalar[]{Tuning.Percent(120), Tuning.Percent(100), Tuning.Percent(100), Tuning.Percent(75), Tuning.Percent(50), Tuning.Percent(33), Tuning.Percent(25)};
        BackhandSpeedCurve = new Scalar[]{Tuning.Percent(DampingFactor), Tuning.Percent(35), Tuning.Percent(50), Tuning.Percent(100), Tuning.Percent(BaseHeight), Tuning.Percent(200), Tuning.Percent(300)};
        SmashSpeedCurve = new Scalar[]{Tuning.Percent(140), Tuning.Percent(90), Tuning.Percent(75), Tuning.Percent(70), Tuning.Percent(75), Tuning.Percent(80), Tuning.Percent(85)};
        StepsD = new Scalar[]{Tuning.Percent(120), Tuning.Percent(175), Tuning.Percent(180), Tuning.Percent(BaseHeight), Tuning.Percent(125), Tuning.Percent(115), Tuning.Percent(105)};
        AimCurves = new Scalar[][]{
            new Scalar[]{Tuning.Percent(35), Tuning.Percent(70), Tuning.Percent(50), Tuning.cmn(1) / 3000},
            new Scalar[]{Tuning.cmr(17), Tuning.cmr(100), Tuning.cmr(50), Tuning.cmr(0)}};
        DefaultHeight = Tuning.Percent(-10);
        DefaultPlan = new MotionState();
        UpDirection = new UnityEngine.Vector3(0f, 1f, 0f);
        // For every entry except index 5, the ShotFrames and ShotRecoveries values add up to 10;
        // index 5 has 8 and 8.
        ShotFrames = new int[]{8, 8, 6, 5, 2, 8, 8, 6, 8};
        ShotRecoveries = new int[]{2, 2, 4, 5, 8, 8, 2, 4, 2};
        ShotTargetDistances = new int[]{225, 175, 160, BaseHeight, 140, BaseHeight, 200, 170, 225};
        ShotClips = new AnimationClip2[]{AnimationClip2.dxp, AnimationClip2.dxs, AnimationClip2.dyh, AnimationClip2.dyj, AnimationClip2.dxr, AnimationClip2.dxu};
        ShotDelays = new Scalar[]{(Scalar)1, (Scalar)1, (Scalar)1, (Scalar)1, Tuning.Percent(50), Tuning.Percent(50), Tuning.Percent(50)};
        PreShotDelay = Tuning.Percent(20);
        PostShotDelay = Tuning.Percent(20);
        ReactionTimers = new int[SmallStep];
        ShotChances = new int[]{5, 140, 90, 80, 60, HandIndex, 95, 70, 20};
        ApproachSpeeds = new Scalar[]{Tuning.cmr(0), Tuning.cmr(100), Tuning.cmr(175), Tuning.cmr(175), Tuning.cmr(200), Tuning.cmr(225), Tuning.cmr(LargeStep)};
        ShotPriorities = new int[]{1, 1, 2, 2, 3, 2, 1, 2, 1};
        CachedSpeed = Tuning.Percent(90);
        BoostTable = new int[]{SmallStep, SmallStep, 8, 6, 4, 4, SmallStep, 6, SmallStep};
        ShotStaminaCosts = new int[]{2, 2, 4, 4, 8, 8, 2, 6, 2};
        DefaultFatigue = Tuning.Percent(25);
        Bias = Tuning.Percent(560);
        // CourtDirectionOffsets cycles -1, 0, 1 three times and ends with 0. Costs groups the same
        // ten slots as 1, 3, 2 and a final 0, following the threes-plus-one shape of
        // ButtonAxisMappings.
        CourtDirectionOffsets = new int[]{-1, 0, 1, -1, 0, 1, -1, 0, 1, 0};
        Costs = new byte[]{1, 1, 1, 3, 3, 3, 2, 2, 2, 0};
        fqw = new ActionKind[]{ActionKind.cuk, ActionKind.cuq, ActionKind.cuk, ActionKind.cun, ActionKind.cuk, ActionKind.cur, ActionKind.cuq, ActionKind.cus, ActionKind.cuu, ActionKind.cuu};
        Reach = new int[]{1, 3, 2, 2, 2, 1, 3, 2, 1};
        Recoil = new Scalar[]{Tuning.Percent(LargeStep), Tuning.Percent(300), Tuning.Percent(500), Tuning.Percent(600), Tuning.Percent(800), Tuning.Percent(500), Tuning.Percent(300), Tuning.Percent(550), Tuning.Percent(275)};
        // Four rows of seven values; negative entries appear only at the start of rows 0 and 2.
        Sweeps = new Scalar[][]{
            new Scalar[]{Tuning.Percent(-10), Tuning.Percent(SmallStep), Tuning.Percent(20), Tuning.Percent(25), Tuning.Percent(25), Tuning.Percent(20), Tuning.Percent(DampingFactor)},
            new Scalar[]{Tuning.Percent(SmallStep), Tuning.Percent(20), Tuning.Percent(HandIndex), Tuning.Percent(35), Tuning.Percent(35), Tuning.Percent(40), Tuning.Percent(45)},
            new Scalar[]{Tuning.Percent(-10), Tuning.Percent(0), Tuning.Percent(DampingFactor), Tuning.Percent(HandIndex), Tuning.Percent(50), Tuning.Percent(55), Tuning.Percent(60)},
            new Scalar[]{Tuning.Percent(0), Tuning.Percent(SmallStep), Tuning.Percent(DampingFactor), Tuning.Percent(DampingFactor), Tuning.Percent(20), Tuning.Percent(DampingFactor), Tuning.Percent(SmallStep)}};
        // Multipliers, BaseCounts and Caps are nine-entry int tables, and every BaseCounts value
        // is zero or below.
        Multipliers = new int[]{7, 9, 7, 6, 5, 4, 8, 8, 8};
        BaseCounts = new int[]{-4, 0, 0, -2, -1, 0, -2, -1, -3};
        Caps = new int[]{50, 60, 50, 40, HandIndex, 20, 50, 50, 75};
        // Values run from -1 to 3; only index 0 is negative.
        ShotSpins = new int[]{-1, 3, 2, 1, 0, 0, 2, 1, 1};
        DefaultShotSettings = new ShotSettings();
        PowerThresholds = new Scalar[]{Tuning.Percent(90), Tuning.Percent(110), Tuning.Percent(120), Tuning.Percent(160), Tuning.Percent(200), Tuning.Percent(BaseHeight), Tuning.Percent(105), Tuning.Percent(140), Tuning.Percent(100)};
        AccuracyThresholds = new Scalar[]{Tuning.Percent(35), Tuning.Percent(50), Tuning.Percent(75), Tuning.Percent(90), Tuning.Percent(120), Tuning.Percent(85), Tuning.Percent(45), Tuning.Percent(80), Tuning.Percent(40)};
        Baseline = Tuning.Percent(65);
        // Nine rows of three values each, the same shape as HighCurves below.
        LowCurves = new Scalar[][]{
            new Scalar[]{Tuning.cmr(0), Tuning.cmr(0), Tuning.cmr(20)},
            new Scalar[]{Tuning.cmr(0), Tuning.cmr(SmallStep), Tuning.cmr(50)},
            new Scalar[]{Tuning.cmr(0), Tuning.cmr(HandIndex), Tuning.cmr(100)},
            new Scalar[]{Tuning.cmr(50), Tuning.cmr(100), Tuning.cmr(LargeStep)},
            new Scalar[]{Tuning.cmr(100), Tuning.cmr(205), Tuning.cmr(750)},
            new Scalar[]{Tuning.cmr(25), Tuning.cmr(50), Tuning.cmr(200)},
            new Scalar[]{Tuning.cmr(0), Tuning.cmr(5), Tuning.cmr(40)},
            new Scalar[]{Tuning.cmr(25), Tuning.cmr(70), Tuning.cmr(200)},
            new Scalar[]{Tuning.cmr(0), Tuning.cmr(0), Tuning.cmr(HandIndex)}};
        HighCurves = new Scalar[][]{
            new Scalar[]{Tuning.cmr(0), Tuning.cmr(5), Tuning.cmr(40)},
            new Scalar[]{Tuning.cmr(0), Tuning.cmr(HandIndex), Tuning.cmr(100)},
            new Scalar[]{Tuning.cmr(25), Tuning.cmr(75), Tuning.cmr(BaseHeight)},
            new Scalar[]{Tuning.cmr(50), Tuning.cmr(LargeStep), Tuning.cmr(750)},
            new Scalar[]{Tuning.cmr(100), Tuning.cmr(1000), Tuning.cmr(1000)},
            new Scalar[]{Tuning.cmr(25), Tuning.cmr(BaseHeight), Tuning.cmr(300)},
            new Scalar[]{Tuning.cmr(0), Tuning.cmr(20), Tuning.cmr(75)},
            new Scalar[]{Tuning.cmr(35), Tuning.cmr(BaseHeight), Tuning.cmr(300)},
            new Scalar[]{Tuning.cmr(0), Tuning.cmr(SmallStep), Tuning.cmr(60)}};
        Gains2 = new Scalar[][]{
            new Scalar[]{Tuning.Percent(5), Tuning.Percent(20), Tuning.Percent(35), Tuning.Percent(100), Tuning.Percent(200), Tuning.Percent(300), Tuning.Percent(400)},
            new Scalar[]{Tuning.Percent(SmallStep), Tuning.Percent(HandIndex), Tuning.Percent(45), Tuning.Percent(BaseHeight), Tuning.Percent(LargeStep), Tuning.Percent(350), Tuning.Percent(500)}};
        SpinCurve = new Scalar[]{Tuning.Percent(0), Tuning.Percent(0), Tuning.Percent(55), Tuning.Percent(80), Tuning.Percent(100), Tuning.Percent(65), Tuning.Percent(0), Tuning.Percent(60), Tuning.Percent(0)};
        // Lookahead and Damping hold three values each, and each Damping argument to
        // Tuning.Percent is 50 below the matching Lookahead argument.
        Lookahead = new Scalar[]{Tuning.Percent(140), Tuning.Percent(180), Tuning.Percent(220)};
        Damping = new Scalar[]{Tuning.Percent(90), Tuning.Percent(130), Tuning.Percent(170)};
        // Three rows of three steps. StepX is 1 throughout the first row and 2 in the others,
        // while StepY stays within -1 to 1.
        MoveSteps = new MoveStep[][]{
            new MoveStep[]{new MoveStep(){StepX = 1, StepY = 0}, new MoveStep(){StepX = 1, StepY = 1}, new MoveStep(){StepX = 1, StepY = -1}},
            new MoveStep[]{new MoveStep(){StepX = 2, StepY = 0}, new MoveStep(){StepX = 2, StepY = 1}, new MoveStep(){StepX = 2, StepY = 0}},
            new MoveStep[]{new MoveStep(){StepX = 2, StepY = 0}, new MoveStep(){StepX = 2, StepY = -1}, new MoveStep(){StepX = 2, StepY = 0}}};
        BaseDistance = Tuning.Percent(60);
        // MinRange is BaseDistance divided by DampingFactor, MaxDistance is twice BaseDistance,
        // and MinDistance lies MinRange below MaxDistance, so MinDistance + MinRange equals
        // MaxDistance. These lines must keep this order, since each reads the ones before it.
        MinRange = BaseDistance / DampingFactor;
        MaxDistance = BaseDistance * 2;
        MinDistance = MaxDistance - MinRange;
        // Three float triples in the 0 to 1 range; read as RGB they run green, orange, red.
        ColorStops = new float[][]{
            new float[]{0f, 1f, 0f},
            new float[]{1f, 0.627451f, 0f},
            new float[]{1f, 0f, 0f}};
        // Nine values: zero at indices 1 and 2, and Tuning.Percent(125) at both ends.
        ShotScores = new Scalar[]{Tuning.Percent(125), Tuning.Percent(0), Tuning.Percent(0), Tuning.Percent(25), Tuning.Percent(50), Tuning.Percent(BaseHeight), Tuning.Percent(50), Tuning.Percent(25), Tuning.Percent(125)};
        HitWindow = Tuning.Percent(20);
        MissWindow = Tuning.Percent(33);
        // These fixed-size arrays (4, 4, 2, 2 and 2 slots) are allocated once, and nothing in this
        // constructor fills them.
        BallStartPositions = new FixedVector[4];
        BallEndPositions = new FixedVector[4];
        BallBouncePositions = new FixedVector[2];
        SeparatingMasks = new int[2];
        ClipDots = new Scalar[2];
        MatchRules = new ScalarMatrix();
        ShotBlendsA = ArrayFactory.bwx<BallController.CourtCell>(2);
        ShotBlendsB = ArrayFactory.bwx<BallController.CourtCell>(2);
        ShotBlendsC = ArrayFactory.bwx<BallController.CourtCell>(2);
        ForehandBlend = new BallController.CourtCell();
        BackhandBlend = new BallController.CourtCell();
        VolleyBlend = new BallController.CourtCell();
        ServeDuration = Tuning.Percent(25);
    }

    /// <summary>
    /// Models a run over Time. PositionAt gives StartVelocity + (InitialVelocity·t +
    /// Velocity·t²/2)·SpeedRatio, and DistanceAt is 100 times the integral of the unscaled form,
    /// Lift·t + Drag·t² + CubicCoefficient·t³. Callers set StartVelocity, EndVelocity,
    /// InitialVelocity, Time and Dist, then call Solve before FindTimeForDistance, because Solve
    /// builds the reduced cubic and search bounds the lookup reads.
    /// </summary>
    internal class BallTrajectory {
        /// <summary>
        /// CubicCoefficient, Drag and Lift are the t³, t² and t coefficients of DistanceAt. Offset,
        /// ReducedP and CubicTerm hold the reduced-cubic form built at the end of Solve.
        /// </summary>
        private Scalar CubicCoefficient;
        private Scalar Drag;
        private Scalar Lift;
        private Scalar Offset;
        private Scalar ReducedP;
        private Scalar CubicTerm;
        private Scalar LowerBound;
        private Scalar UpperBound;
        /// <summary>
        /// Scales the InitialVelocity and Velocity part of PositionAt; Solve chooses it so that
        /// PositionAt(Time) equals StartVelocity + EndVelocity.
        /// </summary>
        private Scalar SpeedRatio;
        internal Scalar InitialVelocity;
        internal Scalar Velocity;
        internal Scalar Time;
        internal Scalar Dist;
        internal Scalar Acceleration;
        internal Scalar EndVelocity;
        internal Scalar StartVelocity;

        /// <summary>
        /// Clears the three inputs that Solve and ComputeAcceleration start from; Time, Dist and
        /// the solved terms keep their old values.
        /// </summary>
        internal void ResetState() {
            StartVelocity = EndVelocity = InitialVelocity = (Scalar)0;
        }

        /// <summary>
        /// When EndVelocity converts to true, the result is the average rate EndVelocity / Time.
        /// Otherwise it is the constant acceleration that covers Dist under DistanceAt's factor of
        /// 100, from Dist = 100·a·Time²/2. Example: Dist 200 and Time 2 give 2·200/(100·4) = 1.
        /// </summary>
        internal void ComputeAcceleration() {
            Acceleration = (bool)EndVelocity ? EndVelocity / Time : 2 * Dist / (100 * MathUtil.Square(Time));
        }

        internal void Solve(Scalar target, Scalar previous) {
            // Extrapolates by half of the latest change: target 10 after previous 6 becomes 12.
            target += (target - previous) / 2;
            // Velocity is the steady rate that moves InitialVelocity to the extrapolated target
            // over Time; the coefficients below are built from it for a first DistanceAt
            // evaluation.
            Velocity = (target - InitialVelocity) / Time;
            CubicCoefficient = 100 * Velocity / 6;
            Drag = 100 * InitialVelocity / 2;
            Lift = 100 * StartVelocity;

            // DistanceAt is linear in InitialVelocity and Velocity, so scaling both by (Dist -
            // linearPart) / curvedPart makes DistanceAt(Time) land on Dist. Example: linearPart
            // 200, curvedPart 100 and Dist 250 give a scale of 0.5. When curvedPart is zero, the
            // values are kept unscaled.
            Scalar linearPart = 100 * StartVelocity * Time;
            Scalar curvedPart = DistanceAt(Time) - linearPart;
            if ((bool)curvedPart) {
                Scalar scale = (Dist - linearPart) / curvedPart;
                InitialVelocity *= scale;
                Velocity *= scale;
            }

            // Set to 1 first so that PositionAt returns the unscaled gain; otherwise the ratio
            // from an earlier Solve would skew it. The new ratio makes PositionAt(Time) equal
            // StartVelocity + EndVelocity, and it stays 1 when the gain is zero.
            SpeedRatio = (Scalar)1;
            Scalar gained = PositionAt(Time) - StartVelocity;
            SpeedRatio = (bool)gained ? EndVelocity / gained : (Scalar)1;
            // Very small curvature is dropped, so FindTimeForDistance uses its lower-order branch
            // instead of dividing by a tiny CubicCoefficient.
            if (MathUtil.Abs(Velocity) < Tuning.Percent(SmallStep)) {
                Velocity = (Scalar)0;
            }

            // Rebuilt because the scale step and the snap above changed InitialVelocity and
            // Velocity. The assertions that follow check that the result still reaches Dist, and
            // StartVelocity + EndVelocity, within Tuning.Percent(1).
            CubicCoefficient = 100 * Velocity / 6;
            Drag = 100 * InitialVelocity / 2;
            Lift = 100 * StartVelocity;

            Scalar reached = DistanceAt(Time);
            Assert.Check(MathUtil.Abs(Dist - reached) < Tuning.Percent(1), string.Empty);
            Scalar endPosition = PositionAt(Time);
            Assert.Check(MathUtil.Abs(StartVelocity + EndVelocity - endPosition) < Tuning.Percent(1), string.Empty);

            // With Velocity zero, CubicCoefficient is zero too, and FindTimeForDistance then takes
            // its lower-order branch, so these fixed values are not read there.
            if (Velocity == 0) {
                Offset = (Scalar)0;
                ReducedP = (Scalar)1000;
                CubicTerm = (Scalar)0;
            } else {
                // Substituting t = x + Offset into CubicCoefficient·t³ + Drag·t² + Lift·t removes
                // the t² term, leaving x³ + ReducedP·x plus a constant. CubicTerm is that constant
                // divided by CubicCoefficient, before any distance is added.
                Scalar ratio = Drag / CubicCoefficient;
                Offset = -Drag / (3 * CubicCoefficient);
                ReducedP = Lift / CubicCoefficient - MathUtil.Square(ratio) / 3;
                CubicTerm = 2 * MathUtil.Square(ratio) * Drag / (27 * CubicCoefficient) - Drag * Lift / (3 * MathUtil.Square(CubicCoefficient));
            }
            // Candidate times may overshoot [0, Time] by Time >> 5 and still be accepted after
            // clamping. Example: Time 64 gives bounds -2 and 66.
            LowerBound = -(Time >> 5);
            UpperBound = Time + (Time >> 5);
        }

        /// <summary>
        /// Inverts DistanceAt: returns a time whose distance matches the argument, using the terms
        /// Solve prepared.
        /// </summary>
        internal Scalar FindTimeForDistance(Scalar distance) {
            Scalar discriminant;
            if (!(bool)CubicCoefficient) {
                // With no curvature and no InitialVelocity, the run is linear and the time is
                // distance / StartVelocity.
                if (!(bool)InitialVelocity) {
                    return distance / StartVelocity;
                }
                // Quadratic case: the roots are (-StartVelocity ± sqrt(StartVelocity² +
                // 2·InitialVelocity·distance)) / InitialVelocity. A negative discriminant means
                // there is no real time, and 0 is returned.
                discriminant = MathUtil.Square(StartVelocity) + 2 * InitialVelocity * distance;
                if (discriminant < 0) {
                    return (Scalar)0;
                }
                discriminant = MathUtil.Sqrt(discriminant);
                Scalar lowRoot = (-StartVelocity - discriminant) / InitialVelocity;
                Scalar highRoot = (-StartVelocity + discriminant) / InitialVelocity;
                // Keeps the smallest non-negative root, or the one closest to zero when both are
                // negative. Example: StartVelocity 2, InitialVelocity 1 and distance 6 give roots
                // -6 and 2, so 2 is returned.
                if (lowRoot < 0) {
                    return highRoot < 0 ? MathUtil.Max(lowRoot, highRoot) : highRoot;
                }
                return highRoot < 0 ? lowRoot : MathUtil.Min(lowRoot, highRoot);
            }

            // shifted acts as q in the reduced cubic x³ + ReducedP·x + q. A positive discriminant
            // q²/4 + p³/27 means exactly one real root, found by Cardano's formula and moved back
            // by Offset.
            Scalar shifted = CubicTerm + distance / CubicCoefficient;
            discriminant = MathUtil.Square(shifted) / 4 + MathUtil.Square(ReducedP) * ReducedP / 27;
            if (discriminant > 0) {
                Scalar root = MathUtil.Sqrt(discriminant);
                return CubicRoot(shifted, (Scalar)1, root) + CubicRoot(shifted, (Scalar)(-1), root) + Offset;
            }

            Scalar radius;
            Scalar angle;
            // Otherwise the three real roots are taken in trigonometric form, 2·radius·cos of a
            // per-branch angle plus Offset. With ReducedP zero the radius is 0, so every branch
            // yields Offset.
            if (ReducedP != 0) {
                Scalar cosine = -shifted / (2 * MathUtil.Sqrt(-MathUtil.Square(ReducedP) * ReducedP / 27));
                angle = MathUtil.Acos(cosine);
                radius = MathUtil.Sqrt(-ReducedP / 3);
            } else {
                angle = (Scalar)1024;
                radius = (Scalar)0;
            }
            // Branches are tried from 2 down to 0. Each candidate is checked against [0, Time] and
            // then against the widened bounds before the next branch is tried. So a slightly
            // out-of-range candidate from a higher branch is clamped and returned ahead of a lower
            // branch. If none fits, Time / 2 is returned.
            for (int branch = 2; branch >= 0; branch--) {
                Scalar candidate = 2 * radius * MathUtil.Cos((angle + 2 * branch * 2048) / 3) + Offset;
                if (candidate >= Tuning.Zero && candidate <= Time) {
                    return candidate;
                }
                if (candidate >= LowerBound && candidate <= UpperBound) {
                    return MathUtil.Clamp(candidate, Tuning.Zero, Time);
                }
            }
            return Time / 2;
        }

        /// <summary>
        /// Real cube root of -shifted/2 + sign·root: the magnitude is raised to one third and the
        /// sign restored, because Pow is applied to the absolute value. Example: value -8 gives -2.
        /// </summary>
        internal Scalar CubicRoot(Scalar shifted, Scalar sign, Scalar root) {
            Scalar value = -shifted / 2 + sign * root;
            return MathUtil.Sign(value) * MathUtil.Pow(MathUtil.Abs(value), Tuning.One / 3);
        }

        /// <summary>
        /// SpeedRatio scales only the gain on top of StartVelocity, not StartVelocity itself.
        /// </summary>
        internal Scalar PositionAt(Scalar time) {
            return StartVelocity + (InitialVelocity * time + Velocity * MathUtil.Square(time) / 2) * SpeedRatio;
        }

        /// <summary>
        /// Uses the coefficients last set by Solve, not the current InitialVelocity and Velocity
        /// fields.
        /// </summary>
        internal Scalar DistanceAt(Scalar time) {
            Scalar squared = MathUtil.Square(time);
            return Lift * time + Drag * squared + CubicCoefficient * squared * time;
        }

        /// <summary>
        /// Writes label, Time, Dist and Acceleration to the Unity log as floats; Acceleration shows
        /// whatever ComputeAcceleration last stored.
        /// </summary>
        internal void Print(string label) {
            UnityEngine.Debug.LogFormat("SRun '{0}' : Time = {1:f} ; Dist = {2:f} ; Acc = {3:f}\n", new object[]{label, Time.ToFloat(), Dist.ToFloat(), Acceleration.ToFloat()});
        }
    }

    internal class GhostFrame {
        /// <summary>
        /// Directions and shot type are stored as sbyte, which limits each to -128..127.
        /// </summary>
        internal sbyte DirectionX;
        internal sbyte DirectionY;
        internal sbyte ShotType;
        internal Scalar StartValue;
        internal Scalar EndValue;
        internal Scalar Duration;
    }

    internal class SkinSet {
        internal IniFile ColorSet;
        internal UnityEngine.Texture2D Portrait;
        internal UnityEngine.Texture2D Thumbnail;
        /// <summary>
        /// Defaults to unlocked; a skin counts as locked only when this is set to false.
        /// </summary>
        internal bool IsUnlocked = true;
    }

    internal partial class ShotAnimation {
        /// <summary>
        /// Left null in many AnimInfo entries, so readers must allow for a missing name.
        /// </summary>
        internal string AnimationName;
    }

    internal class BoneSetting {
        internal string BoneName;
        internal int ParentIndex;
        internal float Weight;
        /// <summary>
        /// Set only for ClavicleL and ClavicleR in BoneOverrides; false otherwise.
        /// </summary>
        internal bool IsPivot;
    }

    internal class MoveStep {
        internal int StepX;
        internal int StepY;
    }
}
