internal partial class CourtScene
{
    /// <summary>
    /// Builds the court-line mesh, or reuses a cached one, and then applies the configured line
    /// color. The cache has two slots, chosen by the level's NoCorridor setting: slot 1 when it is
    /// set, slot 0 otherwise. Passing rebuild as true creates a new object even when that slot is
    /// already filled. The color step runs on both paths.
    /// </summary>
    internal void BuildCourtMesh(bool rebuild = false)
    {
        UnityEngine.MeshRenderer renderer;
        bool noCorridor = Helpers.Settings.GetBool(LevelName, "NoCorridor", false);
        string materialPath = "Courts/Models/Materials/CourtLine";

        CourtObject = CourtLineObjects[(noCorridor ? 1 : 0)];
        // Reuse path: the geometry already exists, so only the renderer is fetched for the color
        // step below.
        if (CourtObject != null && !rebuild)
            renderer = CourtObject.GetComponent<UnityEngine.MeshRenderer>();
        else
        {
            int side;
            int line;
            int k;

            // Quad budget, which must equal what the loops emit. Side 0 gives 2+2+2+1+1 quads,
            // because its first three rows cross z = 0 and are split in two. Side 1 gives 2+2, and
            // the four cross lines give 4, for 16 in all. With NoCorridor the first row is skipped
            // on both sides, which removes 4 quads and leaves 12.
            int quadCount = (5 - (noCorridor ? 2 : 0)) * 2 + 4 + 2;
            // The new object is stored back into the cache slot. DontDestroyOnLoad keeps it alive
            // across scene loads, so later calls can reuse it.
            CourtObject = (CourtLineObjects[(noCorridor ? 1 : 0)] = new UnityEngine.GameObject(CourtLineNames[(noCorridor ? 1 : 0)]));
            UnityEngine.Object.DontDestroyOnLoad(CourtObject);
            UnityEngine.MeshFilter filter = CourtObject.AddComponent<UnityEngine.MeshFilter>();
            UnityEngine.Mesh mesh = new UnityEngine.Mesh();
            filter.mesh = mesh;
            mesh.name = CourtLineNames[(noCorridor ? 1 : 0)];
            UnityEngine.Vector3[] vertices = new UnityEngine.Vector3[quadCount * 4];
            UnityEngine.Vector3[] normals = new UnityEngine.Vector3[quadCount * 4];
            UnityEngine.Vector2[] uvs = new UnityEngine.Vector2[quadCount * 4];
            // Each quad has four vertices and two triangles, so it needs six indices.
            int[] indices = new int[(quadCount * 2) * 3];
            float[] xs = new float[2];
            // xs and zs hold the two x edges and the two z edges of the quad being built.
            float[] zs = new float[2];

            float lineWidth = 7f;
            float lineMargin = lineWidth * 0.125f;
            // Row tables refer to this array by code, with entry |code|-1, and the sign of the
            // code gives the sign of the coordinate. For example, code -1 means -1189.
            float[] dimensions = { 1189f, 640f, Tuning.cmz(BaseDelay), Tuning.cmz(AltBaseScale), 1167f, -1f };

            // Makes code 4 resolve to the same x as code 3.
            if (noCorridor)
                dimensions[3] = Tuning.cmz(BaseDelay);

            // Each row is {x0 code, x1 code, z code, flag}. A flag of 1 marks a line whose corners
            // are mitred against the flag-1 side row.
            int[][] crossLines = { new[] { -4, 4, 1, 1 }, new[] { -3, 3, 2, 0 } };

            // Each row is {x code, z0 code, z1 code, flag}. An x code of 0 means a line centred on
            // x = 0.
            int[][] sideLines = { new[] { 4, -1, 1, 1 }, new[] { 3, -1, 1, 0 }, new[] { 0, -2, 2, 0 }, new[] { 0, 1, 5, 0 }, new[] { 0, -1, -5, 0 } };

            // Vertex k takes its x from xs[k % 2] and its z from zs[k / 2], so these two triangles
            // cover the rectangle.
            int[] quadIndices = { 0, 2, 1, 1, 2, 3 };

            float[] uvCoords = { 0.0625f, 0.9375f, 0f };

            int vertexCount = 0;
            int triangleCount = 0;

            // With width 7 and margin 0.875, the offset is 7.875 and the base stretch is 19.6875.
            float lineOffset = lineWidth + lineMargin;
            float inset = 0f;
            float stretch = lineOffset * 2.5f;

            // In split view each view gets half the screen height, so the height is halved before
            // the adjustment is computed.
            float screenAdjust = UnityEngine.Screen.height;

            if (lk == ViewMode.Split)
                screenAdjust *= 0.5f;

            // The adjustment grows as the height drops below 600. A height of 400 gives 7.875 × 1
            // = 7.875, any height of 600 or more gives 0, and any height of 300 or less is capped
            // at 1.5 × 7.875 = 11.8125.
            screenAdjust = lineOffset * UnityEngine.Mathf.Clamp((600f - screenAdjust) / 200f, 0f, 1.5f);
            dimensions[4] -= screenAdjust;

            // This runs after entry 4 has been reduced, so it changes only the stretch. It can
            // make the adjustment negative: at a height of 800 it gives -3.9375, and the stretch
            // becomes 15.75.
            if (Helpers.Settings.GetInt("Display", "MultiSample", 0, true) > 1)
                screenAdjust -= lineOffset * 0.5f;

            stretch += screenAdjust;

            // Side 0 draws all five side rows at positive x. Side 1 draws only the first two,
            // mirrored to negative x. Each side also draws both cross lines, mirrored in z by the
            // sign.
            for (side = 0; side < 2; side++)
            {
                bool firstSide = ((side == 0));
                int lineCount = (firstSide ? 5 : 2);
                float sign = (firstSide ? 1f : -1f);

                for (line = 0; line < lineCount; line++)
                {
                    xs[0] = (sideLines[line][0] != 0 ? dimensions[UnityEngine.Mathf.Abs(sideLines[line][0]) - 1] : 0f) * sign;
                    xs[1] = 0f;
                    zs[0] = dimensions[UnityEngine.Mathf.Abs(sideLines[line][1]) - 1];
                    zs[1] = dimensions[UnityEngine.Mathf.Abs(sideLines[line][2]) - 1];

                    // The skip comes before any vertex is written, so the counters do not advance.
                    // The quad budget already leaves these rows out.
                    if (line == 0 && noCorridor)
                        continue;

                    for (k = 0; k < 2; k++)
                    {
                        if (sideLines[line][k + 1] < 0)
                            zs[k] = -zs[k];
                    }


                    // A centred line spans from -3.5 to 3.5 in x.
                    if (sideLines[line][0] == 0)
                    {
                        xs[0] = -lineWidth * 0.5f - inset;
                        xs[1] = -xs[0];
                    }
                    else
                    {
                        // An edge line grows inward from its dimension by lineOffset. At positive
                        // x it spans x - 7.875 to x, and at negative x it spans x to x + 7.875.
                        // Its outer edge moves out by inset, which at 0 leaves it unchanged.
                        xs[1] = xs[0];

                        if (xs[0] < 0f)
                        {
                            xs[0] -= inset;
                            xs[1] += lineOffset;
                        }
                        else
                        {
                            xs[0] -= lineOffset;
                            xs[1] += inset;
                        }
                    }

                    // Rows with flag 0 are shortened toward z = 0 at both ends by stretch -
                    // lineWidth, which is 12.6875 with the base stretch.
                    if (sideLines[line][3] == 0)
                    {
                        for (k = 0; k < 2; k++)
                        {
                            if (zs[k] < 0f)
                                zs[k] += stretch - lineWidth;
                            else
                                zs[k] -= stretch - lineWidth;
                        }

                        // Rows ending at +5 have their x pair swapped by Helpers.Swap, which keeps
                        // the winding consistent with the mirrored row.
                        if (sideLines[line][2] == 5)
                            Helpers.Swap(ref xs[0], ref xs[1]);
                    }

                    // A row whose ends have opposite signs is drawn as two quads that meet at z =
                    // 0. skipRow marks the seam row, so the corner adjustment below leaves the
                    // seam untouched.
                    bool crossesNet = ((zs[0] * zs[1]) < 0f);
                    int segmentCount = (crossesNet ? 2 : 1);
                    int skipRow = -1;
                    float savedZ = zs[1];

                    if (crossesNet)
                    {
                        zs[1] = 0f;
                        skipRow = 1;
                    }

                    for (int segment = 0; segment < segmentCount; segment++)
                    {
                        for (k = 0; k < 4; k++)
                        {
                            int row = k / 2;

                            vertices[k + vertexCount].x = xs[k % 2];
                            vertices[k + vertexCount].z = zs[row];
                            vertices[k + vertexCount].y = 0f;
                            normals[k + vertexCount] = UnityEngine.Vector3.up;
                            // u runs across the line's width and v along its length. The cross
                            // lines swap the two lookups so this holds for both orientations.
                            uvs[k + vertexCount].x = uvCoords[k % 2];
                            uvs[k + vertexCount].y = uvCoords[k / 2];

                            // For flag-1 rows, the inner-edge vertices at each open end are pulled
                            // toward z = 0 by stretch. The outer-edge vertices move outward by
                            // inset. This bevels the corner where the row meets a flag-1 cross
                            // line.
                            if (sideLines[line][3] != 0 && row != skipRow)
                            {
                                if ((k & 1) != 0 ^ vertices[k + vertexCount].x > 0f)
                                {
                                    if (vertices[k + vertexCount].z < 0f)
                                        vertices[k + vertexCount].z += stretch;
                                    else
                                        vertices[k + vertexCount].z -= stretch;
                                }
                                else if (vertices[k + vertexCount].z < 0f)
                                    vertices[k + vertexCount].z -= inset;
                                else
                                    vertices[k + vertexCount].z += inset;
                            }

                            // Scaling by 0.01 is done last, after every adjustment has been
                            // applied in the unscaled units.
                            vertices[k + vertexCount] *= 0.01f;
                        }

                        for (k = 0; k < 6; k++)
                            indices[triangleCount * 3 + k] = quadIndices[k] + vertexCount;

                        vertexCount += 4;
                        triangleCount += 2;

                        // The second segment runs from the seam to the saved end, so row 0 becomes
                        // the seam.
                        if (crossesNet)
                        {
                            zs[0] = 0f;
                            zs[1] = savedZ;
                            skipRow = 0;
                        }
                    }
                }

                // Row 0 spans ±entry 3 at z = ±1189 and carries flag 1. Row 1 spans ±entry 2 at z
                // = ±640.
                for (line = 0; line < 2; line++)
                {
                    xs[0] = dimensions[UnityEngine.Mathf.Abs(crossLines[line][0]) - 1];
                    xs[1] = dimensions[UnityEngine.Mathf.Abs(crossLines[line][1]) - 1];
                    zs[0] = dimensions[UnityEngine.Mathf.Abs(crossLines[line][2]) - 1] * sign;
                    zs[1] = 0f;

                    for (k = 0; k < 2; k++)
                    {
                        if (crossLines[line][k] < 0)
                            xs[k] = -xs[k];
                    }

                    // The line's thickness runs toward z = 0 and equals stretch, not lineOffset.
                    zs[1] = zs[0];

                    if (zs[0] < 0f)
                    {
                        zs[0] -= inset;
                        zs[1] += stretch;
                    }
                    else
                    {
                        zs[0] -= stretch;
                        zs[1] += inset;
                    }

                    // Flag-0 cross lines are shortened at each end by 0.75 × 7 = 5.25.
                    if (crossLines[line][3] == 0)
                    {
                        for (k = 0; k < 2; k++)
                        {
                            if (xs[k] < 0f)
                                xs[k] += lineWidth * 0.75f;
                            else
                                xs[k] -= lineWidth * 0.75f;
                        }
                    }

                    for (k = 0; k < 4; k++)
                    {
                        vertices[k + vertexCount].x = xs[k % 2];
                        vertices[k + vertexCount].z = zs[k / 2];
                        vertices[k + vertexCount].y = 0f;
                        normals[k + vertexCount] = UnityEngine.Vector3.up;
                        uvs[k + vertexCount].x = uvCoords[k / 2];
                        uvs[k + vertexCount].y = uvCoords[k % 2];

                        // With NoCorridor the mitre is skipped, because the side row it would meet
                        // is not drawn. When it applies, inner-edge ends are pulled in by
                        // lineOffset to match the side row's width.
                        if (crossLines[line][3] != 0 && !noCorridor)
                        {
                            if (k >= 2 ^ vertices[k + vertexCount].z > 0f)
                            {
                                if (vertices[k + vertexCount].x < 0f)
                                    vertices[k + vertexCount].x += lineOffset;
                                else
                                    vertices[k + vertexCount].x -= lineOffset;
                            }
                            else if (vertices[k + vertexCount].x < 0f)
                                vertices[k + vertexCount].x -= inset;
                            else
                                vertices[k + vertexCount].x += inset;
                        }

                        vertices[k + vertexCount] *= 0.01f;
                    }

                    for (k = 0; k < 6; k++)
                        indices[triangleCount * 3 + k] = quadIndices[k] + vertexCount;

                    vertexCount += 4;
                    triangleCount += 2;
                }
            }

            // Checks that the quad budget computed above matches the number of quads actually
            // emitted.
            Assert.Check((vertexCount == vertices.Length), string.Empty);
            Assert.Check(((triangleCount * 3) == indices.Length), string.Empty);

            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uvs;
            // Indices are set after the vertices, so every index refers to a vertex that already
            // exists.
            mesh.SetIndices(indices, UnityEngine.MeshTopology.Triangles, 0);

            renderer = CourtObject.AddComponent<UnityEngine.MeshRenderer>();

            renderer.sharedMaterial = UnityEngine.Resources.Load(materialPath, typeof(UnityEngine.Material)) as UnityEngine.Material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        UnityEngine.Color lineColor = Menu.ParseHexColor(Config.GetString("Data", "LinesColor", "0xF0F0F0F0"));

        // The color is set on the shared material, so every renderer using that material changes
        // with it.
        renderer.sharedMaterial.color = lineColor;
    }

    /// <summary>
    /// Refreshes each of the four entries in Players, skipping those whose role is None.
    /// </summary>
    internal void ResetAllPlayers()
    {
        for (int index = 0; index < 4; index++)
        {
            AiController player = Players[index];

            if (player.Profile.Soul == PlayerRole.None)
                continue;

            player.RebuildModel(false);
            player.UpdateShadow(false);
            player.bpz();
        }
    }

    /// <summary>
    /// Publishes HUD info values to the "Intern" settings and returns the state, possibly remapped
    /// by px. A caller's skip request is honoured only while fewer than 3000 clock units have
    /// passed since the last publish, which is stored in CameraAngle. Once that time has passed,
    /// the call publishes anyway.
    /// </summary>
    internal BallState SendHudState(BallState state, float value = 0f, int variant = 0, bool skip = true)
    {
        skip &= (CameraAngle + 3000f) > (long)CGameTe.GameClock;

        if (state == BallState.bba)
        {
            variant = 1;

            // The counter is bumped only on the first bba call after AllowServeCue was last
            // cleared.
            if (!AllowServeCue)
            {
                AllowServeCue = true;
                CourtSlotGrid[BallBoyCount][(ActiveIndex & 1)].Values[BaseTimeOffset]++;
            }

            if (px == BallState.bbe)
                state = BallState.bbc;
            else if (px == BallState.bbd)
                state = BallState.bbb;
        }
        else if (state == BallState.bbl)
        {
            // If px matches neither case, the method returns at once and writes nothing, even when
            // skip is false.
            if (px == BallState.baz)
                state = BallState.bbc;
            else if (px == BallState.@bay)
                state = BallState.bbb;
            else
                return state;
        }
        else if (state == BallState.bbf || state == BallState.bbi)
        {
            if (!skip)
            {
                Helpers.Settings.SetDouble("Intern", "HudInfoNum", value);
                Helpers.Settings.SetString("Intern", "HudInfoOther", MenuSystem.GetLocalized(AnimationNames[variant], true, false));
            }

            // The handled values are zeroed here, so HudNbBall is published as 0 for these states.
            value = 0f;
        }
        else if (state == BallState.bbg || state == BallState.bbh || state == BallState.bbj || state == BallState.bbm || state == BallState.bbn)
        {
            if (!skip)
                Helpers.Settings.SetDouble("Intern", "HudInfoOther", value);

            value = 0f;
        }
        else if (state == BallState.bbk)
        {
            bool useMiles = CGameTe.SoundToggle.GetBool();

            if (!skip)
            {
                Helpers.Settings.SetString("Intern", "HudInfoNum", MenuSystem.GetLocalized(useMiles ? "MphKmh02" : "MphKmh01", true, false));

                // The 0.621 factor converts km/h to mph when the toggle is set. Rounding is
                // half-up: 150 km/h gives 93.15, then Floor(93.65) gives 93.
                if (useMiles)
                    value *= 0.621f;

                value = UnityEngine.Mathf.Floor(value + 0.5f);
                Helpers.Settings.SetDouble("Intern", "HudInfoOther", value);
            }

            value = 0f;
        }

        if (skip)
            return state;

        // The publish time is recorded only when values are actually written.
        CameraAngle = CGameTe.GameClock.ToFloat();

        Helpers.Settings.SetDouble("Intern", "HudInfo", (double)(int)state);
        Helpers.Settings.SetDouble("Intern", "HudNbBall", value);
        Helpers.Settings.SetDouble("Intern", "HudBallRed", (double)variant);

        return state;
    }

    /// <summary>
    /// Writes each player's stats into a HUD slot derived from player positions. Bit 0 of the slot
    /// flips when Lens × Players[0].PosY is positive. Bit 1 flips when Flags2 for that team is set
    /// and the partner at slot + 2 lies at a smaller Lens-scaled x.
    /// </summary>
    internal void UpdateHudStats()
    {
        for (int index = 0; index < 4; index++)
        {
            AiController player = Players[index];

            int slot = index;

            if (HudLayer.Lens * Players[0].PosY > 0)
                slot ^= 1;

            if (Flags2[slot & 1] && Players[((slot & 1) + 2)].PosX * HudLayer.Lens < Players[(slot & 1)].PosX * HudLayer.Lens)
                slot ^= 2;

            if (player.Profile.Soul == PlayerRole.djw || !player.Profile.UseTiredness)
            {
                // 2 lies outside the 0–1 range of the clamped fatigue below, so a gauge that
                // should not apply can be told apart.
                Players[slot].fmo.SetDouble(2D);
            }
            else
            {
                Players[slot].fmo.SetDouble(MathUtil.Clamp(player.Fatigue, Tuning.Zero, Tuning.One).ToFloat());
                // Mathf.Lerp clamps its t. A Limits[0] of 50 or less gives EnergyModeRatio[0, 1],
                // 100 or more gives 1, and 75 gives the midpoint.
                Players[slot].fmp.SetDouble(UnityEngine.Mathf.Sqrt(player.Boost.ToFloat()) * UnityEngine.Mathf.Lerp(Draw2.EnergyModeRatio[0, 1], 1f, 2f * (player.Limits[0] - 50) * 0.01f));
                Players[slot].fmq.SetDouble(player.Stats[24].ToFloat());
                
                // The effort multiplier falls from 1.5 to 1 as bzl goes from 10 to 40. bzl 10
                // gives 30, bzl 25 gives 62.5, and bzl 40 gives 80.
                float effort = player.bzl * 2f * UnityEngine.Mathf.Lerp(1.5f, 1f, UnityEngine.Mathf.Clamp01((player.bzl - 10f) / 30f));
                Players[slot].fmr.SetDouble(effort);
            }
        }
    }

    internal void SubmitMatchReport()
    {
        if (GameMode.fyf != GameMode.MatchPhase.akm)
            return;

        GameMode.fyv = Players[(0)].Style.bua + " vs " + Players[(1)].Style.bua;
        GameMode.og = string.Empty;

        // Sets 0 to BallBoyCount inclusive are joined with spaces, for example "6/4 3/6".
        for (int set = 0; set <= BallBoyCount; set++)
        {
            GameMode.og += string.Format("{0}{1:D}/{2:D}", (set != 0) ? " " : string.Empty, GameScores[set][0], GameScores[set][1]);
        }

        // The clock is divided in float, and the cast truncates: 125999 gives 125.
        GameMode.ReportEntry[] entries = new GameMode.ReportEntry[] {
            new GameMode.ReportEntry{ fyb = "pt", Value = (int)((long)CGameTe.GameClock / 1000f), Mode = GameMode.ReportMode.ddm },
            new GameMode.ReportEntry{ fyb = null, Value = 0, Mode = GameMode.ReportMode.ddm }
        };

        GameMode.cbd(true, entries);
    }

    internal bool IsFlagSet()
    {
        // Tests bit 2 (value 4) of Flags.
        return (Flags & 4) != 0;
    }

    internal void LoadPlayerLevel(int playerIndex, int fileIndex = -1)
    {
        AiController player = Players[playerIndex];

        player.AnimationState = LevelName;
        player.AnimationState += "_p";

        if (fileIndex < 0)
            fileIndex = playerIndex;

        // Adds a character counted from '1': fileIndex 0 gives "_p1" and 2 gives "_p3". An index
        // of 9 or more gives a character that is not a digit.
        player.AnimationState += (char)(fileIndex + 49);

        // In demo playback only the grunt index is set. The level is not loaded and the name
        // fields are left as they are.
        if (CGameSys.m_DemoMode == DemoMode.Playback)
        {
            player.SetGruntIndex();
            return;
        }

        player.Load(player.AnimationState);
        player.RefreshLevelPhase();

        player.Style.btz = CGame.WorldTour.uz(player.Style.Name, 16);
        player.Style.bua = CGame.WorldTour.uz(player.Style.Name, 8);

        int spaceIndex = player.Style.Name.IndexOf(' ');

        // Stores the position of the first space in the name, or 0 when there is none, because Max
        // turns -1 into 0.
        player.Style.eie = (byte)UnityEngine.Mathf.Max(0, spaceIndex);
    }

    internal void SyncPlayerSides(int sourceIndex)
    {
        // A sourceIndex of -1 uses Players[0] as the reference. In that case no index is skipped,
        // so Players[0] itself is reset if it has role djw.
        AiController source = Players[UnityEngine.Mathf.Max(0, sourceIndex)];

        for (int index = 0; index < 4; index++)
        {
            AiController player = Players[index];

            if (index == sourceIndex || player.Profile.Soul != PlayerRole.djw)
                continue;

            if (sourceIndex != -1)
            {
                // Copies only onto players still at the default Drag and Mass of 1, so values
                // already changed are kept.
                if (player.Drag == 1 && player.Mass == 1)
                {
                    player.Drag = source.Drag;
                    player.Mass = source.Mass;
                }
            }
            else if (player.Drag == source.Drag && player.Mass == source.Mass)
            {
                player.Drag = (Scalar)1;
                player.Mass = (Scalar)1;
            }
        }
    }

    internal Scalar ComputeAngleScore(Scalar angle)
    {
        // Weights are piecewise. Degrees up to 60 count once, the next BaseTimeOffset degrees
        // count twice, and degrees above 90 count three times. An angle of 100 scores 30 +
        // 2·min(40, BaseTimeOffset) + 60.
        Scalar score = MathUtil.Max(Tuning.Zero, angle - 90) * 3;
        score += MathUtil.Clamp(angle - 60, Tuning.Zero, (Scalar)BaseTimeOffset) * 2;
        score += MathUtil.Min((Scalar)60, angle) * 1;

        return score;
    }

    internal void ReadCourtSetting(string section)
    {
        // CourtIndex is left unchanged in phase akm unless fyh is set, and in demo mode bci.
        // Otherwise it reads the "Court" key, defaulting to 7.
        if (GameMode.fyf != GameMode.MatchPhase.akm || GameMode.fyh)
        {
            if (CGameSys.m_DemoMode != DemoMode.bci)
                CourtIndex = Helpers.Settings.GetInt(section, "Court", 7, true);
        }
    }
}
