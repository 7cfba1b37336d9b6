internal partial class AiController : BoneChain {
    /// <summary>
    /// Refreshes each action's clips in three passes. First, the animation list prefabs are loaded
    /// once. Second, the controller's clips are bound to actions once. Third, each enabled action
    /// is loaded again if its outfit file name changed, or every one of them when force is set or
    /// ForceReload differs from its value at the last call.
    /// </summary>
    internal void RebuildAnimations(bool force = false) {
        // The hash tables are built with the names (static constructor): the judges play before any player's rebuild.
        if (AnimLists[0] == null) {
            // Walks action indices from Stance up to 40; disabled actions keep a null entry in
            // AnimLists.
            for (ActionId action = ActionId.Stance; (int)action < 41; action++)
            {
                if (IsActionDisabled(action)) {
                    continue;
                }

                int actionIndex = (int)action;
                AnimLists[actionIndex] = new CAnimList[1];
                // Each action's list prefab sits in its own folder under the action's name, e.g.
                // Models/Animation/<name>/!List.
                string path = "Models/Animation/" + AnimNames[actionIndex] + "/!List";
                UnityEngine.GameObject listObject = UnityEngine.Resources.Load(path, typeof(UnityEngine.GameObject)) as UnityEngine.GameObject;
                // A missing prefab leaves the one-element array holding null and only logs a
                // warning.
                if (listObject != null) {
                    AnimLists[actionIndex][0] = listObject.GetComponent<CAnimList>();
                    CAnimList list = AnimLists[actionIndex][0];
                    // Only checks the list: each entry must have a strike clip whose name matches
                    // the action's name at its start. A mismatch is logged, not removed.
                    for (int entry = 0; entry < list.m_List.Length; entry++) {
                        Assert.Check(list.m_List[entry].m_Strike != null, "Missing Animation in CAnimList");
                        if (list.m_List[entry].m_Strike != null && !Helpers.MatchesAt(list.m_List[entry].m_Strike.name, AnimNames[actionIndex], 0)) {
                            UnityEngine.Debug.LogWarningFormat("Wrong Animation '{0}' in CAnimList '{1}'", new object[]{list.m_List[entry].m_Strike.name, AnimNames[actionIndex]});
                        }
                    }
                } else {
                    UnityEngine.Debug.LogWarningFormat("Can't find AnimList '{0}'", new object[]{path});
                }
            }
        }
        // Runs while action 0 still reports zero length, so the clips are bound once and later
        // calls leave them alone.
        if (Actions[0].Length == 0f) {
            UnityEngine.AnimationClip[] clips = this.Animator.Animator.runtimeAnimatorController.animationClips;
            for (int clipIndex = 0; clipIndex < clips.Length; clipIndex++) {
                // Names are tried from index 40 down, and the first that matches the start of the
                // clip's name wins. Each clip goes to at most one action, and where two names both
                // match, the one with the higher index takes it.
                for (int nameIndex = 40; nameIndex >= 0; nameIndex--) {
                    UnityEngine.AnimationClip clip = clips[clipIndex];
                    if (AnimNames[nameIndex] != null && Helpers.MatchesAt(clip.name, AnimNames[nameIndex], 0)) {
                        Actions[nameIndex].ApplyClip(clip);
                        break;
                    }
                }
            }
        }
        for (int i = 0; i < 41; i++) {
            ActionId action = (ActionId)i;
            if (AnimNames[i] == null || IsActionDisabled(action)) {
                continue;
            }
            // Talents 31 and 32 each choose one animation of a pair. Talent 32 non-zero drops
            // action 0 and keeps StanceAlt, and zero does the reverse; talent 31 does the same for
            // Move and MoveAlt.
            if ((int)action == 0 && Style.Talent[32] != 0f || (action == ActionId.StanceAlt && Style.Talent[32] == 0f || (action == ActionId.Move && Style.Talent[31] != 0f || action == ActionId.MoveAlt && Style.Talent[31] == 0f))) {
                continue;
            }
            // AnimInfo[i].bsl names an outfit slot, with 255 meaning none, and that slot's value
            // in CurrentOutfit picks the file. With no slot, or a slot holding 255, slot 1 is used
            // and fallback is set; when the slot held 255 and slot 1 is 255 too, outfit 0 is used.
            int outfit = (int)AnimInfo[i].bsl;
            bool fallback = false;
            if (outfit == 255) {
                outfit = Style.CurrentOutfit[1];
                fallback = true;
            } else {
                outfit = Style.CurrentOutfit[outfit];
                if (outfit == 255) {
                    outfit = Style.CurrentOutfit[1];
                    fallback = true;
                    if (outfit == 255) {
                        outfit = 0;
                    }
                }
            }
            AnimationInfo info = Actions[i];
            // The outfit index is one-based in the file name: outfit 2 of an action named X gives
            // X03.
            string fileName = AnimNames[i] + (outfit + 1).ToString("D2");
            // Skips reloading when the file is unchanged, force is off and ForceReload has not
            // changed since the last rebuild.
            if (fileName == info.FileName && !force && PrevForceReload == ForceReload) {
                continue;
            }
            string folder = string.Format("Models/Animation/{0}/", (object)AnimNames[i]);
            info.ResetSpeed();
            // Load receives the action's 01 file as the default name plus the fallback flag; a
            // non-null result names the matching legs clip.
            string legsName = info.Load(folder, fileName, action, this, AnimNames[i] + "01", fallback);
            // Actions 22 to 30 loop; all others play once.
            ApplyWrapMode(action, (int)action >= 22 && (int)action < 31);
            if (action == ActionId.Jog) {
                // Jog speed grows with Index: with Index 2 it is multiplied by 1 + 2 ×
                // LevelSpeedStep.
                info.Speed *= 1 + this.Index * Tuning.LevelSpeedStep;
            }
            // Actions below 11 each pair with a legs action at index i + 11. The legs speed is
            // reset every time, but the legs clip reloads only when Load returned a legs name and
            // ForceReload is off.
            if ((int)action < 11) {
                AnimationInfo legs = Actions[i + 11];
                legs.ResetSpeed();
                if (legsName != null && !ForceReload) {
                    legs.Load(folder, legsName, (ActionId)(11 + i), this, null, false);
                    ApplyWrapMode(legs.Action, false);
                }
            }
        }
        // Stored so the next call can tell whether ForceReload changed in between.
        PrevForceReload = ForceReload;
    }
    /// <summary>
    /// Sets the wrap mode of the action's 01 clip in both the body's AnimOverride and the rig's
    /// override controller, skipping whichever has no such clip. The action is marked ready only
    /// when it loops.
    /// </summary>
    internal void ApplyWrapMode(ActionId action, bool loop) {
        for (int i = 0; i < 2; i++) {
            UnityEngine.AnimationClip clip = (i == 0 ? AnimOverride : Audio.OverrideController)[AnimNames[(int)action] + "01"];
            if (clip != null) {
                clip.wrapMode = loop ? UnityEngine.WrapMode.Loop : UnityEngine.WrapMode.Once;
            }
        }
        Actions[(int)action].IsReady = loop;
    }
    /// <summary>
    /// Shadow quality 0 uses a simple shadow object, created on first need and scaled by Unit so it
    /// follows the player's height. Higher qualities hide it and, when updateCasters is set, let
    /// the model's renderers cast shadows instead.
    /// </summary>
    internal void UpdateShadow(bool updateCasters = true) {
        if ((int)CGameTe.ShadowQuality == 0) {
            if (Shadow == null) {
                Shadow = new SceneObject("ShadowSimple", SceneObject.MaterialMode.StaticMeshConvertedFromDynamicMesh, false);
                Shadow.SetPrefix(this.Index, null);
            }
            Shadow.SetScale(Unit.ToFloat());
            Shadow.SetVisible(true);
        } else if (Shadow != null) {
            Shadow.SetVisible(false);
        }
        if (updateCasters) {
            CourtScene.SetCastShadows(Root, ((int)CGameTe.ShadowQuality >= 1));
        }
    }
    /// <summary>
    /// Gives a reference weight for a height in cm. The height is converted to inches, and every
    /// inch above 60 adds 2.3 to a base of 50 (45.5 for females), with a floor of 10. For 185 cm:
    /// 185 / 2.54 = 72.8, and (72.8 − 60) × 2.3 = 29.5, so a male gets 79.5.
    /// </summary>
    internal static float ComputeProportionScale(float height, bool female) {
        return UnityEngine.Mathf.Max(10f, (female ? 45.5f : 50f) + 2.3f * (height / 2.54f - 60f));
    }
    /// <summary>
    /// Builds or updates the player's model. The mesh and animator are rebuilt only when the model
    /// name changes, and height, head and girth are rescaled when mesh, height, outfit or weight
    /// changed. It then reloads animations, switches menu or game rendering, and returns true when
    /// the mesh was rebuilt.
    /// </summary>
    internal bool RebuildModel(bool inMenu = false) {
        // The racket rig is created once; later calls only reset its animator.
        if (Audio == null) {
            Audio = new RacketRig("PlayerUpperBiped", SceneObject.MaterialMode.StaticMeshConvertedFromDynamicMesh);
        } else {
            Audio.ResetAnimator();
        }
        if (inMenu) {
            // In the menu, sex, height, weight and hand come from the settings section named by
            // AnimationState.
            Profile.Female = Helpers.Settings.GetBool(this.AnimationState, "Female", false);
            // For a junior, the settings hold the adult height and weight in Talent 33 and 34, and
            // the toggles get the shorter GetHeight and GetWeight values. Other players take the
            // clamped settings straight into the toggles.
            if (Style.JuniorNbDay != 0) {
                Style.Talent[33] = UnityEngine.Mathf.Clamp(Helpers.Settings.GetFloat(this.AnimationState, "Height", 185f), 25f, 1000f);
                Style.Talent[34] = UnityEngine.Mathf.Clamp(Helpers.Settings.GetFloat(this.AnimationState, "Weight", 85f), 10f, 1000f);
                Toggles[33] = Scalar.FromFloat(Style.GetHeight());
                Toggles[34] = Scalar.FromFloat(Style.GetWeight());
            } else {
                Toggles[33] = Scalar.FromFloat(UnityEngine.Mathf.Clamp(Helpers.Settings.GetFloat(this.AnimationState, "Height", 185f), 25f, 1000f));
                Toggles[34] = Scalar.FromFloat(UnityEngine.Mathf.Clamp(Helpers.Settings.GetFloat(this.AnimationState, "Weight", 85f), 10f, 1000f));
            }
            // Any stored hand other than -1 becomes 1, so after this the toggle is -1 or 1; -1
            // mirrors the model further down.
            Toggles[HandIndex] = (Scalar)Helpers.Settings.GetInt(this.AnimationState, "Hand", 1, true);
            if (Toggles[HandIndex] != -1) {
                Toggles[HandIndex] = (Scalar)1;
            }
        }
        // Career matches limit height to between 155 and MaxHeight.
        if (GameMode.fyf == GameMode.MatchPhase.Career) {
            Toggles[33] = MathUtil.Clamp(Toggles[33], (Scalar)155, (Scalar)MaxHeight);
        }
        int variant = 1;
        // variant is fixed at 1, giving PlayerMale01 or PlayerFemale01; a court setup section of
        // that name may replace it through its Model key.
        string modelName = string.Concat(Profile.Female ? "PlayerFemale" : "PlayerMale", variant.ToString("D2"));
        ModelConfig = CGameTe.ActiveCourtSetup.GetSection(modelName, false, false);
        if (ModelConfig != null) {
            modelName = ModelConfig.GetString("Model", modelName, true);
        }
        // Mesh LOD 0 selects the model whose name ends in L.
        if (CGameSys.m_MeshLod == 0) {
            modelName += "L";
        }
        bool dynamicMeshChanged = false;
        // The model is rebuilt only when there is no root, or when its name differs (ignoring
        // case) from the chosen model name.
        if (Root == null || !Root.name.Equals(modelName, System.StringComparison.OrdinalIgnoreCase)) {
            // The old mesh is unloaded and its root destroyed before Build creates the new one; in
            // the menu, the last selected index is reset too.
            UnloadMesh();
            if (Root != null) {
                UnityEngine.Object.Destroy(Root);
                Root = null;
                if (inMenu) {
                    CommandHandler.LastSelectedIndex = -1;
                }
            }
            Build(modelName, SceneObject.MaterialMode.ConvertedDynamicMeshInGame, true, true);
            AddMeshAndCloth();
            dynamicMeshChanged = true;
            if (Animator != null) {
                Animator.Set(Root);
            } else {
                Animator = new AnimatorPlayer(Root);
            }
            // Wraps the current controller in a new override controller and installs it, so
            // animation loads and ApplyWrapMode write into this one.
            AnimOverride = new UnityEngine.AnimatorOverrideController(Animator.Animator.runtimeAnimatorController);
            Animator.Animator.runtimeAnimatorController = AnimOverride;
            MenuObject = Root.AddComponent<CMenuObject3d>();
            // Must follow Build, because it caches the racket and clavicle rest poses of the new
            // skeleton.
            CacheBones();
        } else if (!inMenu) {
            // With the same model outside the menu, the racket bone and the rig's pivot bone are
            // both put back to the racket pose cached by CacheBones.
            UnityEngine.Transform rigRacket = Audio.PivotBone.Bone;
            UnityEngine.Vector3 position = RacketLocalPos;
            BoneRacket.Bone.localPosition = position;
            rigRacket.localPosition = position;
            UnityEngine.Transform rigRacketRotation = Audio.PivotBone.Bone;
            UnityEngine.Quaternion rotation = RacketLocalRot;
            BoneRacket.Bone.localRotation = rotation;
            rigRacketRotation.localRotation = rotation;
        }
        bool outfitChanged = ApplyOutfit(-1);
        // PrevHeight is the height the last scale pass used; any change triggers a new pass.
        bool heightChanged = Toggles[33] != PrevHeight;
        if (dynamicMeshChanged || heightChanged || outfitChanged) {
            PrevHeight = Toggles[33];
            if (ModelConfig != null) {
                // Makes the standing height follow the height toggle while only a headFactor share
                // of the head follows the body. HeadScale works out to headFactor × (heightRatio ×
                // headCorrection) + (1 − headFactor). headCorrection is solved so that body ×
                // ModelScale + head × HeadScale equals heightRatio × modelHeight when baseScale is
                // 1.
                Scalar proportionHeight = new Scalar(ModelConfig.GetString("ProportionHeight", "185", true));
                Scalar modelHeight = new Scalar(ModelConfig.GetString("Height", "0", true));
                if (modelHeight <= 0) {
                    modelHeight = proportionHeight;
                }
                // baseScale maps the model's own Height to its ProportionHeight; with Height
                // missing or not positive, it is 1.
                Scalar baseScale = proportionHeight / modelHeight;
                // Example: ProportionHeight 185 and height 90.5 give heightRatio 0.5. A head of
                // 185 / 9 = 20.56 then gives a correction of 0.9025, ModelScale 0.451, head bone
                // scale 1.973 and HeadScale 0.890. The check holds: 164.44 × 0.451 + 20.56 × 0.890
                // ≈ 92.5, half of 185.
                Scalar heightRatio = (Toggles[33] + 2) / proportionHeight;
                Scalar headFactor = Tuning.Percent(20);
                Scalar headHeight = new Scalar(ModelConfig.GetString("HeadHeight", "0", true));
                // Juniors move headFactor from 20% toward -10%, so the head grows relative to the
                // body. The move is scaled by youth and by JuniorNbDay over 1460 (capped at 1).
                // youth is 50% at or below BaseHeight and reaches 100% at 100 above it.
                if (Style.JuniorNbDay != 0) {
                    Scalar youth = MathUtil.Lerp(Tuning.Percent(50), Tuning.Percent(100), MathUtil.Clamp((Toggles[33] - BaseHeight) / 100, Tuning.Zero, Tuning.One));
                    headFactor = MathUtil.Lerp(Tuning.Percent(20), Tuning.Percent(-10), youth * MathUtil.Min(Tuning.One, Tuning.cmn(Style.JuniorNbDay) / 1460));
                }
                if (headHeight <= 0) {
                    // Without HeadHeight, the head is taken as one ninth of the model height.
                    headHeight = modelHeight / 9;
                }
                Scalar bodyHeight = modelHeight - headHeight;
                Scalar headCorrection = (bodyHeight + headHeight * (1 + (headFactor - 1) / heightRatio)) / (bodyHeight + headHeight * headFactor);
                ModelScale = baseScale * heightRatio * headCorrection;
                Scalar headScale = headFactor + (1 - headFactor) / (heightRatio * headCorrection);
                // The racket bones take the head's scale as well.
                SetBoneScale("Head", headScale.ToFloat(), false);
                SetBoneScale("Racket", headScale.ToFloat(), false);
                SetBoneScale("RacketVisible", headScale.ToFloat(), false);
                HeadScale = headScale * (heightRatio * headCorrection);
            } else {
                // Without a model config section, the scale is the fixed SmallStep.
                ModelScale = (Scalar)SmallStep;
            }
            Stretch = ModelScale.ToFloat();
            // Unit is 1 at a height of 183: (183 + 2) / 185. UpdateShadow sizes the simple shadow
            // by it.
            Unit = (Toggles[33] + 2) / 185;
            // The Bozo bit of the main game's button mask applies Bozo after each scale pass.
            if ((CGameTe.MainGame.lj & ButtonMask.Bozo) != 0) {
                Bozo();
            }
        }
        // A left hand (-1) negates the anchor's x scale to mirror the whole model, on top of
        // Stretch.
        this.Anchor.localScale = new UnityEngine.Vector3 (Toggles[HandIndex] == -1 ? -1f : 1f, 1f, 1f) * Stretch;

        // Girth is recomputed on the same triggers as the scale pass, plus any weight change.
        if (dynamicMeshChanged || heightChanged || outfitChanged || Toggles[34] != PrevWeight) {
            PrevWeight = Toggles[34];
            // The model's reference height and weight come from ProportionHeight and
            // ProportionWeight, 185 and 85 by default.
            float weightFromDB = ModelConfig != null ? ModelConfig.GetFloat("ProportionHeight", 185f, true) : 185f;
            float weightScale = ModelConfig != null ? ModelConfig.GetFloat("ProportionWeight", 85f, true) : 85f;
            // girth is √(weight / reference weight at the player's height) × √(reference weight at
            // the model's height / model weight), so the model at its own height and weight gets
            // 1. Example: a male of 185 and 100 on the default model gives √(100 / 79.5) × √(79.5
            // / 85) = 1.085.
            float oldCalc = ComputeProportionScale(weightFromDB, Profile.Female);
            float weightSqrt = UnityEngine.Mathf.Sqrt(oldCalc / weightScale);
            float newCalc = ComputeProportionScale(PrevHeight.ToFloat(), Profile.Female);
            float girth = UnityEngine.Mathf.Sqrt(PrevWeight.ToFloat() / newCalc) * weightSqrt;
            // The deviation from 1 is stretched by about 1.18: 1.085 becomes 1.100.
            girth = (girth - 1f) * 1.1764705f + 1f;
            // Every node except the root at index 0 first takes the full girth, linked, on axis 0,
            // without keeping its position.
            for (int i = 1; i < Nodes.Length; i++) {
                BoneChain.BoneNode node = Nodes[i];
                node.UniformScale = girth;
                node.Axis = 0;
                node.IsScaleLinked = true;
                node.KeepPosition = false;
            }
            // BoneOverrides then refine named bones. The scale lerps from 1 at weight 0 to girth
            // at weight 1, and weight 0 unlinks the scale. IsPivot keeps the position and
            // ParentIndex sets the axis. A bone name that is not found trips the assertion and is
            // otherwise skipped.
            for (int i = 0; i < BoneOverrides.Length; i++) {
                BoneSetting setting = BoneOverrides[i];
                BoneChain.BoneNode node = FindCharacterSegment(setting.BoneName);
                Assert.Check(!(node == null), string.Empty);
                if (node != null) {
                    float scale = UnityEngine.Mathf.Lerp(1f, girth, setting.Weight);
                    node.Axis = setting.ParentIndex;
                    node.UniformScale = scale;
                    node.IsScaleLinked = !(setting.Weight == 0f);
                    node.KeepPosition = setting.IsPivot;
                }
            }
            // The scales are applied to the bones, then the racket rig is bound to this chain
            // again.
            ApplyScales();
            Audio.Bind(this);
        }
        SnapshotTargets();
        // Forcing the reload after a mesh rebuild makes every action load into the new override
        // controller, even when its file name is unchanged.
        RebuildAnimations(dynamicMeshChanged);
        CalibrateStrikePoints();
        // Layer, light layer and probe use change only when the menu state flips (the XOR) or a
        // new mesh was built.
        if (inMenu ^ MenuMode || dynamicMeshChanged) {
            SetLayer(inMenu ? "Menu3D" : "Default");
            ResetLayer(inMenu ? "Light Layer 7" : "Light Layer default");
            SetProbeUsage(inMenu ? UnityEngine.Rendering.LightProbeUsage.Off : UnityEngine.Rendering.LightProbeUsage.BlendProbes, inMenu ? UnityEngine.Rendering.ReflectionProbeUsage.Off : UnityEngine.Rendering.ReflectionProbeUsage.Simple);
            MenuMode = inMenu;
        }
        // Outside the menu, the root is shown and the menu component disabled. In the menu, an
        // active model not yet in MenuPose jumps straight to it, with Normal update mode set
        // first.
        if (!inMenu) {
            Root.SetActive(true);
            ((UnityEngine.Behaviour)MenuObject).enabled = false;
        } else if (this.Animator.ctp != ActionId.MenuPose && Root.activeSelf) {
            this.Animator.Animator.updateMode = UnityEngine.AnimatorUpdateMode.Normal;
            this.Animator.PlayImmediate(ActionId.MenuPose, 0f, 0);
        }
        // The menu animates on unscaled time, so it keeps moving when Time.timeScale is 0; matches
        // animate in step with physics.
        this.Animator.Animator.updateMode = inMenu ? UnityEngine.AnimatorUpdateMode.UnscaledTime : UnityEngine.AnimatorUpdateMode.AnimatePhysics;
        return dynamicMeshChanged;
    }
    /// <summary>
    /// Looks up the bones by name, any of which may be null. It records the racket's local position
    /// and rotation and both clavicle positions as rest poses; the racket pose is what RebuildModel
    /// restores when it keeps the model.
    /// </summary>
    internal void CacheBones() {
        BoneHandL = FindCharacterSegment("HandL");
        BoneRacket = FindCharacterSegment("Racket");
        BonePelvis = FindCharacterSegment("Pelvis");
        BoneBase = FindCharacterSegment("Base");
        BoneHead = FindCharacterSegment("Head");
        BoneNeck = FindCharacterSegment("Neck");
        BoneSpine = FindCharacterSegment("Spine");
        BoneUpperSpine = FindCharacterSegment("UpperSpine");
        BoneThighL = FindCharacterSegment("ThighL");
        BoneThighR = FindCharacterSegment("ThighR");
        BoneClavicleL = FindCharacterSegment("ClavicleL");
        BoneClavicleR = FindCharacterSegment("ClavicleR");
        BoneRacketMesh = FindCharacterSegment("RacketMesh");
        BoneRacketVisible = FindCharacterSegment("RacketVisible");
        if (BoneRacket != null) {
            RacketLocalPos = BoneRacket.Bone.localPosition;
            RacketLocalRot = BoneRacket.Bone.localRotation;
        }
        if (BoneClavicleL != null) {
            ClavicleLPos = BoneClavicleL.Bone.localPosition;
        }
        if (BoneClavicleR != null) {
            ClavicleRPos = BoneClavicleR.Bone.localPosition;
        }
    }
    /// <summary>
    /// Picks an entry from a token list where each name is followed by number tokens: a single
    /// number, a lo-hi range, or * matching any number. Base mode only tests: it returns true with
    /// outValue naming the first entry whose numbers hold outNum. The other modes call
    /// ApplyVariant: non-matching names get no letter, a matched name (or the last name in Return
    /// mode) gets the variant. The result is true only once the mode is Done.
    /// </summary>
    internal bool TryResolveVariant(out string outValue, ref ushort outNum, string strings, VariantMode mode = VariantMode.Base, IniFile dbRoot = null, IniFile.IniSection sectionModel = null) {
        if (strings == null || strings == null) {
            // A null list yields an empty value, false, and an outNum of at least 1.
            outNum = (ushort)UnityEngine.Mathf.Max(1, (int)outNum);
            outValue = string.Empty;
            return false;
        }
        char variant = '\0';
        // DependOf links this model to another section of dbRoot, whose outfit slot is resolved to
        // find its Num. Each ModelX key here whose first token holds that Num, by range, * or
        // exact number, sets the variant to X lower-cased. Example: ModelB = 2-4 with a Num of 3
        // gives variant b. With several matches, the last one wins.
        if (sectionModel != null) {
            string strVarDependOf;
            if ((strVarDependOf = sectionModel.GetString("DependOf", (string)null, true)) != null) {
                IniFile.IniSection dependency = dbRoot.GetSection(strVarDependOf, false, false);
                if (dependency != null) {
                    NamedTint dependencyTint = new NamedTint();
                    LoadOutfitSlot(dependency, ref dependencyTint);
                    IniFile.IniEntry entry = sectionModel.FirstEntry;
                    while (entry != null) {
                        if (entry.Name.Length > 5 && Helpers.StartsWithIgnoreCase(entry.Name, "Model")) {
                            char letter = (char)(entry.Name[5] | 32);
                            if (letter >= 'a' && letter <= 'z' && entry.Value != null) {
                                int num = 0;
                                string range = Helpers.ReadToken(entry.Value, ref num, true, false);
                                int num2 = range.IndexOf('-');
                                if (num2 >= 0) {
                                    if (Helpers.ParseLeadingInt(range, 0) <= dependencyTint.Num && Helpers.ParseLeadingInt(range, num2 + 1) >= dependencyTint.Num) {
                                        variant = letter;
                                    }
                                } else if (range.Length > 0 && range[0] == '*' || Helpers.ParseLeadingInt(range, 0) == dependencyTint.Num) {
                                    variant = letter;
                                }
                            }
                        }
                        entry = entry.Next as IniFile.IniEntry;
                    }
                } else {
                    // A missing DependOf section is logged and leaves no variant.
                    UnityEngine.Debug.LogFormat("Warning: can't find DependOf Section from '{0}' in '{1}'\n", new object[]
					{
						sectionModel.Name,
						dbRoot.FilePath
					});
                }
            }
        }
        bool first = true;
        int position = 0;
        while (true) {
            outValue = Helpers.ReadToken(strings, ref position, true, false);
            // Running out of names returns false unless a match already set Done mode.
            if (outValue.Length == 0) {
                return mode == VariantMode.Done;
            }
            // On the first name only, an outNum of 0 becomes 1, unless the name is #None#. In Base
            // mode, #None# ends the search with an empty value and false.
            if (first && outNum == 0) {
                if (outValue.Equals("#None#", System.StringComparison.OrdinalIgnoreCase)) {
                    if (mode == VariantMode.Base) {
                        outValue = string.Empty;
                        return false;
                    }
                } else {
                    outNum = 1;
                }
            }
            first = false;
            // Peeks at the next token without consuming it, so a token that turns out to be the
            // next name is read again by the outer loop.
            for (;;) {
                int next = position;
                string token = Helpers.ReadToken(strings, ref next, true, false);
                if (token.Length == 0) {
                    if (mode == VariantMode.Return) {
                        ApplyVariant(outValue, true, variant);
                    } else if (mode == VariantMode.Done) {
                        ApplyVariant(outValue, false, '\0');
                    }
                    return mode == VariantMode.Done;
                }
                char lead = token[0];
                // A token that starts with neither a digit nor * begins the next entry.
                if (lead < '0' || lead > '9') {
                    if (lead != '*') {
                        if (mode != VariantMode.Base) {
                            ApplyVariant(outValue, false, '\0');
                        }
                        break;
                    }
                }
                position = next;
                int dash = token.IndexOf('-');
                // Example in Base mode with tokens Shirt 1-3 Polo 4 and outNum 4: 1-3 misses, Polo
                // ends Shirt's numbers, and 4 matches, returning true with outValue Polo.
                if (dash >= 0 && Helpers.ParseLeadingInt(token, 0) <= outNum && Helpers.ParseLeadingInt(token, dash + 1) >= outNum) {
                    if (mode == VariantMode.Base) {
                        return true;
                    }
                    ApplyVariant(outValue, true, variant);
                    mode = VariantMode.Done;
                    break;
                } else {
                    if (lead == '*' || Helpers.ParseLeadingInt(token, 0) == outNum) {
                        if (mode == VariantMode.Base) {
                            return true;
                        }
                        ApplyVariant(outValue, true, variant);
                        mode = VariantMode.Done;
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Writes the current outfit into the settings section named by AnimationState.
    /// </summary>
    internal void SaveOutfit() {
        Style.Save(AnimationState);
    }
    /// <summary>
    /// Builds the tint of one cloth. The name is UseConfig or else the section's name, trimmed, and
    /// must match a name in Style's outfit, ignoring case. A non-zero preset reads section
    /// &lt;name&gt;PresetNN from the settings, turning degrees of hue into 4096ths (90 gives 1024)
    /// and colour factors into PercentScale units. Preset 0 copies the cloth's own tint.
    /// </summary>
    internal void LoadOutfitSlot(IniFile.IniSection configObject, ref NamedTint outConfig) {
        string useConfig = configObject.GetString("UseConfig", null, true);
        if (useConfig == null) {
            useConfig = configObject.Name;
        }
        useConfig = DataFile.TrimName(useConfig);
        for (int num = 0; num < 14; num++) {
            NamedTint cloth = Style.Outfit[num];
            if (cloth.Name.Equals(useConfig, System.StringComparison.OrdinalIgnoreCase)) {
                if (cloth.Preset != 0) {
                    string sectionPath = useConfig + "Preset" + cloth.Preset.ToString("D2");
                    outConfig.Name = useConfig;
                    outConfig.Preset = cloth.Preset;
                    outConfig.Num = (ushort)Helpers.Settings.GetInt(sectionPath, "Num", (int)cloth.Num, true);
                    outConfig.Model =  (byte)Helpers.Settings.GetInt(sectionPath, "Model", 0, true);
                    outConfig.Hue = (ushort)(4096f * Helpers.Settings.GetFloat(sectionPath, "Hue", 0f) / 360f);
                    outConfig.Saturation = (byte)(PercentScale * Helpers.Settings.GetFloat(sectionPath, "Saturation", 1f));
                    outConfig.Brightness =  (byte)(PercentScale * Helpers.Settings.GetFloat(sectionPath, "Brightness", 1f));
                    outConfig.MinSat = (byte)(PercentScale * Helpers.Settings.GetFloat(sectionPath, "MinSat", DefaultMinSaturation));
                    outConfig.Invert = Helpers.Settings.GetBool(sectionPath, "Invert", false);
                } else {
                    outConfig.CopyFrom(cloth);
                }
                // In dark mode, clothes not marked CantWhite lose all saturation and get
                // WhiteBrightness × 100 as brightness, 110 with the default 1.1.
                if (Game.DarkMode && !configObject.GetBool("CantWhite", false)) {
                    outConfig.Saturation = 0;
                    outConfig.Brightness = (byte)(100d * Helpers.Settings.GetDouble("WT_Static", "WhiteBrightness", 1.100000023841858, true));
                }
                
                // The matching cloth type caps Model at the model count for the player's sex. It
                // caps Num at the preset count, less one when the type is Enabled: 5 presets with
                // Enabled allow Num up to 4. A male junior's Num 3 on type 4 becomes 1 before that
                // cap.
                for (int p = 0; p < PresetSlotCount; p++) {
                    ClubProfile clothModelInfo = Player.ClothTypes[p];
                    if (clothModelInfo.Name.Equals(useConfig, System.StringComparison.OrdinalIgnoreCase)) {
                        outConfig.Model = (byte)UnityEngine.Mathf.Min((int)outConfig.Model, (int)(ushort)clothModelInfo.NbModel[Profile.Female ? 1 : 0]);
                        if (!Profile.Female && p == 4 && Style.IsJunior() && outConfig.Num == 3) {
                            outConfig.Num = 1;
                        }
                        outConfig.Num = (ushort)UnityEngine.Mathf.Min((int)outConfig.Num, (int)(ushort)(clothModelInfo.Presets[Profile.Female ? 1 : 0] - (clothModelInfo.Enabled ? 1 : 0)));
                        break;
                    }
                }
                return;
            }
        }
        // A cloth name not found in the outfit gives a neutral tint with no name, Model 255,
        // Preset -1 and Num 1.
        outConfig.Hue = 0;
        outConfig.Invert = false;
        outConfig.Model = (byte)255;
        outConfig.Preset = -1;
        outConfig.Num = 1;
        outConfig.Saturation = 100;
        outConfig.Brightness = 100;
        outConfig.MinSat = 25;
        outConfig.Name = string.Empty;
    }
    /// <summary>
    /// With a slot, only that slot is compared, and a different name counts as changed. Without
    /// one, the first slot with the same name decides, and no such slot counts as changed. A shared
    /// non-zero preset compares only Num; otherwise the whole Tint values are compared.
    /// </summary>
    internal bool IsOutfitChanged(NamedTint tint, int slot = -1) {
        for (int i = 0; i < 14; i++) {
            NamedTint old = OutfitSlots[slot != -1 ? slot : i];
            if (!old.Name.Equals(tint.Name, System.StringComparison.OrdinalIgnoreCase)) {
                if (slot != -1) {
                    return true;
                }
            } else {
                if (old.Preset != 0 && old.Preset == tint.Preset) {
                    return (int)old.Num != (int)tint.Num;
                }
                return (Tint)old != (Tint)tint;
            }
        }
        return true;
    }
    /// <summary>
    /// Recolours one colour in HSV space. isWhite inverts RGB first, the hue shifts with
    /// wrap-around, and saturation is multiplied. Value is multiplied by brightness, which for
    /// colours duller than minSaturation is pulled toward 1 in proportion to the shortfall.
    /// </summary>
    internal static UnityEngine.Color AdjustColor(UnityEngine.Color color, float hueShift, float saturation, float brightness, float minSaturation,  bool isWhite,  bool enabled, ColorBlend blend) {
        if (!enabled) {
            return color;
        }
        float hue;
        float sat;
        float vol;
        UnityEngine.Color.RGBToHSV(isWhite? new UnityEngine.Color(1f - color.r, 1f - color.g, 1f - color.b): color, out hue, out sat, out vol);
        hue = (hue + hueShift) % 1f;
        float newVal;
        // Example: minSaturation 0.25, saturation 0.05 and brightness 0.5 give a shortfall of 0.8
        // and a factor of 0.5 × 0.2 + 0.8 = 0.9. A minSaturation of 0 never enters this branch, so
        // it never divides by zero.
        if (sat < minSaturation) {
            float num5 = (minSaturation - sat) / minSaturation;
            newVal = brightness * (1f - num5) + num5;
        } else {
            newVal = brightness;
        }
        sat = UnityEngine.Mathf.Clamp01(sat * saturation);
        vol = UnityEngine.Mathf.Clamp01(vol * newVal);
        UnityEngine.Color lvarHSV = UnityEngine.Color.HSVToRGB(hue, sat, vol);
        // In Base blend, an alpha strictly between 0 and 1 sets how much of the new colour to
        // keep: twice its distance from 0.5. So alpha 0.75 or 0.25 keeps half, and 0.5 keeps the
        // input RGB.
        if (blend == ColorBlend.Base && (double)color.a != 1.0 && (double)color.a != 0.0) {
            float lerpValue = (double)color.a > 0.5 ? 2f * (color.a - 0.5f) : 2f * (0.5f - color.a);
            for (int x1 = 0; x1 < 3; ++x1)
                lvarHSV[x1] = UnityEngine.Mathf.Lerp(color[x1], lvarHSV[x1], lerpValue);
        }
        // Return blend keeps the input alpha; the other blends return the alpha HSVToRGB gives.
        if (blend == ColorBlend.Return)
            lvarHSV.a = color.a;
        return lvarHSV;
    }
}
