/*
 * Computes replacement circle entities for a plate drawing that changes size.
 * GenerateDynamicHoleArray sorts candidate circles into horizontal and vertical tracks and decides
 * where each track sits across the resized outline. For each track it asks GetTrackHolePositions
 * where the track's clusters belong along the new length. That method keeps, centres, edge-anchors
 * or repeats the clusters, depending on how many there are and where they sat, and returns offsets
 * measured from the track's start. Generated circles go into the caller's list, and handled
 * candidate indices go into the caller's set, so both collections are shared output that the
 * caller supplies.
 */
namespace SmartDoorManagementSystem
{
    public partial class TestRunner : System.Windows.Window
    {
        /// <summary>
        /// Returns one position per hole, measured from the start of a track whose length changes
        /// from trackOrigL to trackNewL. The result may hold more or fewer holes than the input,
        /// because clusters can be repeated or collapsed. Null or empty input gives an empty list.
        /// The strategy depends on the cluster count: one, two, or three and more.
        /// </summary>
        private System.Collections.Generic.List<double> GetTrackHolePositions(System.Collections.Generic.List<SmartDoorManagementSystem.TestRunner.DynamicHoleCluster> clusters, double trackOrigL, double trackNewL, double holeRadius)
        {
            System.Collections.Generic.List<double> positions = new System.Collections.Generic.List<double>();
            if (clusters == null || clusters.Count == 0) return positions;

            // A single cluster counts as centred when its centre lies within 10 units or 3% of the
            // original length from the midpoint. For an original length of 600, that means within
            // 18 units of 300.
            if (clusters.Count == 1)
            {
                double origC = clusters[0].CenterPos;
                double distC = System.Math.Abs(origC - (trackOrigL / 2.0));
                bool isCenteredCluster = (distC <= 10.0 || distC <= trackOrigL * 0.03);

                // A length change under one unit leaves the cluster at its original start, with
                // each hole placed at that start plus its offset.
                if (System.Math.Abs(trackNewL - trackOrigL) < 1.0)
                {
                    double startL = origC - (clusters[0].Width / 2.0);
                    foreach (double offset in clusters[0].Offsets) positions.Add(startL + offset);
                }
                else if (isCenteredCluster)
                {
                    // Centred clusters are repeated only once the track grows past 135% of its
                    // original length. The target spacing is 75% of the original length, clamped
                    // to 350..500. Copies are dropped while L/(n+1) is under the larger of 150 and
                    // six radii. Example: 600 growing to 1000 with radius 5 gives spacing 450 and
                    // round(2.22)=2 copies; 1000/3=333 is at least 150, so the centres land at
                    // 333.3 and 666.7.
                    double clearFlipWidth = System.Math.Max(350.0, System.Math.Min(500.0, trackOrigL * 0.75));
                    double minHoleGap = System.Math.Max(150.0, holeRadius * 6.0);
                    int numHoles = 1;
                    if (trackNewL > trackOrigL * 1.35)
                    {
                        numHoles = System.Math.Max(1, (int)System.Math.Round(trackNewL / clearFlipWidth));
                        while (numHoles > 1 && (trackNewL / (numHoles + 1)) < minHoleGap) numHoles--;
                    }

                    // One copy goes to the new midpoint. Several copies are spaced at n*L/(n+1),
                    // so the end gaps equal the gaps between copies.
                    if (numHoles <= 1)
                    {
                        double posL = trackNewL / 2.0;
                        double startL = posL - (clusters[0].Width / 2.0);
                        foreach (double offset in clusters[0].Offsets) positions.Add(startL + offset);
                    }
                    else
                    {
                        for (int n = 1; n <= numHoles; n++)
                        {
                            double posL = n * trackNewL / (numHoles + 1);
                            double startL = posL - (clusters[0].Width / 2.0);
                            foreach (double offset in clusters[0].Offsets) positions.Add(startL + offset);
                        }
                    }
                }
                else
                {
                    // Off-centre clusters keep their distance to the nearer end. Example: on a
                    // track of 600, a centre at 520 is on the right, 80 from the end, so on a 1000
                    // track it moves to 920. A centre at 100 stays at 100.
                    bool isRightSide = origC > (trackOrigL / 2.0);
                    double distFromEdge = isRightSide ? (trackOrigL - origC) : origC;
                    double newPosL = isRightSide ? (trackNewL - distFromEdge) : distFromEdge;
                    double startL = newPosL - (clusters[0].Width / 2.0);
                    foreach (double offset in clusters[0].Offsets) positions.Add(startL + offset);
                }
            }
            else if (clusters.Count == 2)
            {
                // origRightC is the distance from the right cluster's centre to the track end, not
                // a coordinate. availableSpace is the new distance between the two centres when
                // both keep their end distances.
                double origLeftC = clusters[0].CenterPos;
                double origRightC = trackOrigL - clusters[1].CenterPos;
                double origGap = clusters[1].CenterPos - clusters[0].CenterPos;

                double availableSpace = trackNewL - origRightC - origLeftC;
                bool isSpaceReduced = trackNewL < (trackOrigL - 5.0);

                // minGap is at least 60 and at least five radii, and also at least 65% of the
                // original gap capped at 120. An 800 gap with radius 5 therefore gives 120.
                double minGap = System.Math.Max(System.Math.Max(60.0, holeRadius * 5.0), System.Math.Min(120.0, origGap * 0.65));

                // Only a shrinking track can collapse the pair. When the two centres would sit
                // closer than minGap, only the first cluster is kept, centred on the new length.
                if (isSpaceReduced && (availableSpace < minGap || trackNewL < origLeftC + origRightC + minGap))
                {
                    double posL = trackNewL / 2.0;
                    double startL = posL - (clusters[0].Width / 2.0);
                    foreach (double offset in clusters[0].Offsets) positions.Add(startL + offset);
                }
                else
                {
                    // A gap of 10 or less is replaced by 450 as the repeat spacing. Example: a
                    // track of 1000 with centres at 100 and 900 growing to 2000 gives
                    // availableSpace 1800 and splits round(2.25)=2. Since 900 is at least 120,
                    // three copies of the first cluster land at 100, 1000 and 1900.
                    double idealGap = origGap > 10.0 ? origGap : 450.0;
                    int splits = System.Math.Max(1, (int)System.Math.Round(availableSpace / idealGap));
                    while (splits > 1 && (availableSpace / splits) < minGap) splits--;

                    // With one split, both original clusters are kept. The left one stays at its
                    // original distance from the start, and the right one at its original distance
                    // from the new end.
                    if (splits == 1)
                    {
                        double posLeftL = origLeftC - (clusters[0].Width / 2.0);
                        foreach (double offset in clusters[0].Offsets) positions.Add(posLeftL + offset);
                        double posRightL = trackNewL - origRightC - (clusters[1].Width / 2.0);
                        foreach (double offset in clusters[1].Offsets) positions.Add(posRightL + offset);
                    }
                    else
                    {
                        // Several splits place splits+1 copies of the first cluster only, evenly
                        // from the left centre to the right centre. The second cluster's own hole
                        // pattern is not reused.
                        double splitGap = availableSpace / (double)splits;
                        for (int k = 0; k <= splits; k++)
                        {
                            double centerL = origLeftC + (k * splitGap) - (clusters[0].Width / 2.0);
                            foreach (double offset in clusters[0].Offsets) positions.Add(centerL + offset);
                        }
                    }
                }
            }
            else
            {
                // If any cluster on the 3D track contains multiple holes (like Flange or custom hinges),
                // preserve their internal spacings identically and space the clusters uniformly across the track.
                bool hasFlanges = false;
                // Any cluster with more than one offset selects the pattern branch. A track of
                // single holes uses the median spacing branch.
                for (int i = 0; i < clusters.Count; i++)
                {
                    if (clusters[i].Offsets.Count > 1) { hasFlanges = true; break; }
                }

                if (hasFlanges)
                {
                    // Auto-detect and handle end-flanking flanges
                    bool isLeftEndFlange = clusters[0].BasePos < 50.0 && clusters[0].Offsets.Count == 1 && clusters[1].Offsets.Count > 1;
                    // An end hole is treated separately only when it is a single hole within 50
                    // units of its end and its neighbour is a multi-hole cluster. Such a hole is
                    // placed on its own and left out of the repeated interior.
                    bool isRightEndFlange = (trackOrigL - clusters[clusters.Count - 1].BasePos) < 50.0 && clusters[clusters.Count - 1].Offsets.Count == 1 && clusters[clusters.Count - 2].Offsets.Count > 1;

                    int startInterior = isLeftEndFlange ? 1 : 0;
                    int endInterior = isRightEndFlange ? (clusters.Count - 2) : (clusters.Count - 1);

                    if (isLeftEndFlange)
                    {
                        positions.Add(clusters[0].BasePos);
                    }

                    // leftEnd is the first interior cluster's base position. rightEnd is the
                    // distance from the last interior cluster's base position to the track end. Both
                    // are kept on the new track, and the space between them is what gets refilled.
                    double leftEnd = clusters[startInterior].BasePos;
                    double rightEnd = trackOrigL - clusters[endInterior].BasePos;

                    DynamicHoleCluster template = clusters[startInterior];
                    int internalSplits = endInterior - startInterior;
                    double originalInternalSpace = (trackOrigL - rightEnd - leftEnd);
                    // idealGap is the interior span divided by the number of interior steps. It
                    // falls back to 500 when one interior cluster remains, as with three clusters
                    // whose outer two are both separate end holes.
                    double idealGap = internalSplits > 0 ? (originalInternalSpace / internalSplits) : 500.0;

                    double availableSpace = trackNewL - rightEnd - leftEnd;
                    // Here minGap also covers the template width plus four radii, which keeps
                    // copies from overlapping.
                    double minGap = System.Math.Max(System.Math.Max(60.0, template.Width + holeRadius * 4.0), idealGap * 0.55);

                    if (availableSpace < minGap)
                    {
                        // Compute exactly ONE flange cluster for the single flange when the gap is pinched/crushed
                        double startPos = (trackNewL / 2.0) - (template.Width / 2.0);
                        foreach (double offset in template.Offsets) positions.Add(startPos + offset);
                    }
                    else if (idealGap > 1.0 && availableSpace > 0)
                    {
                        // Repeats use only the first interior cluster as the template, placed from
                        // its base rather than its centre. The copies step by splitGap from
                        // leftEnd, so the last copy's base lands at the new length minus rightEnd.
                        int splits = System.Math.Max(1, (int)System.Math.Round(availableSpace / idealGap));
                        while (splits > 1 && (availableSpace / splits) < minGap) splits--;
                        double splitGap = availableSpace / (double)splits;

                        for (int k = 0; k <= splits; k++)
                        {
                            double centerL = leftEnd + (k * splitGap);
                            foreach (double offset in template.Offsets)
                            {
                                positions.Add(centerL + offset);
                            }
                        }
                    }
                    else
                    {
                        // Reached when idealGap is 1 or less, since availableSpace is at least
                        // minGap and so at least 60 here. Every interior hole keeps its original
                        // position.
                        for (int i = startInterior; i <= endInterior; i++)
                        {
                            foreach (double offset in clusters[i].Offsets)
                            {
                                positions.Add(clusters[i].BasePos + offset);
                            }
                        }
                    }

                    if (isRightEndFlange)
                    {
                        // The right end hole keeps its distance to the far end, so a hole 30 from
                        // the end stays 30 from the new end.
                        double originalRightCenter = trackOrigL - clusters[clusters.Count - 1].BasePos;
                        positions.Add(trackNewL - originalRightCenter);
                    }
                }
                else
                {
                    // With only single holes, the repeat spacing is the median gap between
                    // neighbouring base positions. For an even number of gaps it takes the upper
                    // of the two middle values.
                    System.Collections.Generic.List<double> gaps = new System.Collections.Generic.List<double>();
                    for (int i = 0; i < clusters.Count - 1; i++)
                    {
                        double g = clusters[i + 1].BasePos - clusters[i].BasePos;
                        gaps.Add(g);
                    }
                    gaps.Sort();
                    double idealGap = gaps[gaps.Count / 2];

                    // Example: holes at 50, 350, 650 and 950 on 1000, growing to 1600 with radius
                    // 5, give an ideal gap of 300 and end gaps of 50. That yields availableSpace
                    // 1500, minGap 165 and 5 splits, so six holes at 50, 350, 650, 950, 1250 and
                    // 1550.
                    double leftEndGap = clusters[0].BasePos;
                    double rightEndGap = trackOrigL - clusters[clusters.Count - 1].BasePos;
                    double availableSpace = trackNewL - rightEndGap - leftEndGap;
                    double minGap = System.Math.Max(System.Math.Max(60.0, holeRadius * 4.0), idealGap * 0.55);

                    // When the holes would fall closer than minGap, a single hole is kept at the
                    // new midpoint.
                    if (availableSpace < minGap)
                    {
                        positions.Add(trackNewL / 2.0);
                    }
                    else if (idealGap > 1.0 && availableSpace > 0 && clusters.Count >= 2)
                    {
                        int splits = System.Math.Max(1, (int)System.Math.Round(availableSpace / idealGap));
                        while (splits > 1 && (availableSpace / splits) < minGap) splits--;
                        double splitGap = availableSpace / (double)splits;

                        for (int k = 0; k <= splits; k++)
                        {
                            positions.Add(leftEndGap + (k * splitGap));
                        }
                    }
                    else
                    {
                        // Reached when the median gap is 1 or less. Every hole keeps its original
                        // base position.
                        foreach (var cluster in clusters)
                        {
                            positions.Add(cluster.BasePos);
                        }
                    }
                }
            }

            return positions;
        }

        /// <summary>
        /// Builds new circles for the candidate circles in list3 when the part changes by deltaW
        /// and deltaH. Every candidate is placed in a track and recorded in
        /// dynamicArrayHandledCircleIndices. Generated circles are appended to
        /// dynamicallyGeneratedHoles, so the caller must create both collections.
        /// </summary>
        private void GenerateDynamicHoleArray(SmartDoorManagementSystem.TestRunner.PartSelectionInfo partInfo, System.Collections.Generic.List<int> candidateCircleIndices, System.Collections.Generic.List<DxfEntity> list3, double outlineMinX, double outlineMaxX, double outlineMinY, double outlineMaxY, double width, double height, double deltaW, double deltaH, System.Collections.Generic.HashSet<int> dynamicArrayHandledCircleIndices, System.Collections.Generic.List<DxfEntity> dynamicallyGeneratedHoles)
        {
            if (candidateCircleIndices == null || candidateCircleIndices.Count < 1) return;

            // Positive width and height arguments take precedence over the outline extents as the
            // original size. A non-positive size, before or after the change, ends the method with
            // no output.
            double origW = width > 0.0 ? width : outlineMaxX - outlineMinX;
            double origH = height > 0.0 ? height : outlineMaxY - outlineMinY;
            double newW = origW + deltaW;
            double newH = origH + deltaH;
            if (origW <= 0.0 || origH <= 0.0 || newW <= 0.0 || newH <= 0.0) return;

            System.Collections.Generic.HashSet<int> usedIndices = new System.Collections.Generic.HashSet<int>();

            // Group circles into rows (by Y) and columns (by X) within a 5 unit tolerance
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> yBuckets = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();
            // A circle joins the first existing row whose key lies within 5 units of its Y. A new
            // row is keyed by the rounded Y of its first circle, so keys never drift as circles
            // join. Example: Y values 100.2, 103.9 and 106.0 put the first two under key 100,
            // while 106.0 is 6 away and starts row 106.
            foreach (int idx in candidateCircleIndices)
            {
                DxfEntity circle = list3[idx];
                int key = -1;
                foreach (int existing in yBuckets.Keys)
                {
                    if (System.Math.Abs(existing - circle.CenterY) <= 5.0) { key = existing; break; }
                }
                if (key == -1)
                {
                    key = (int)System.Math.Round(circle.CenterY);
                    yBuckets[key] = new System.Collections.Generic.List<int>();
                }
                yBuckets[key].Add(idx);
            }

            // Columns use the same rule on X. Every circle sits in one row and one column, and the
            // passes below decide which of the two becomes its track.
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> xBuckets = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();
            foreach (int idx in candidateCircleIndices)
            {
                DxfEntity circle = list3[idx];
                int key = -1;
                foreach (int existing in xBuckets.Keys)
                {
                    if (System.Math.Abs(existing - circle.CenterX) <= 5.0) { key = existing; break; }
                }
                if (key == -1)
                {
                    key = (int)System.Math.Round(circle.CenterX);
                    xBuckets[key] = new System.Collections.Generic.List<int>();
                }
                xBuckets[key].Add(idx);
            }

            System.Collections.Generic.List<DynamicHoleTrack> tracks = new System.Collections.Generic.List<DynamicHoleTrack>();
            // Square or wide parts prefer horizontal rows. The preferred direction is collected
            // first and claims its circles, and leftover single circles run along it.
            bool preferHorizontal = origW >= origH;

            // A row becomes a track only when it has at least two unclaimed circles spread more
            // than 30 units apart in X. Tighter groups are left for the column pass or the
            // single-hole pass. The track's fixed Y is that of its first free circle, not an
            // average.
            System.Action collectHorizontalTracks = () =>
            {
                foreach (var bucket in yBuckets)
                {
                    System.Collections.Generic.List<int> free = new System.Collections.Generic.List<int>();
                    foreach (int idx in bucket.Value)
                    {
                        if (!usedIndices.Contains(idx)) free.Add(idx);
                    }
                    if (free.Count < 2) continue;

                    double minX = double.MaxValue;
                    double maxX = double.MinValue;
                    foreach (int idx in free)
                    {
                        minX = System.Math.Min(minX, list3[idx].CenterX);
                        maxX = System.Math.Max(maxX, list3[idx].CenterX);
                    }
                    if (maxX - minX > 30.0)
                    {
                        tracks.Add(new DynamicHoleTrack { IsHorizontal = true, FixedCoord = list3[free[0]].CenterY, CircleIndices = free });
                        foreach (int idx in free) usedIndices.Add(idx);
                    }
                }
            };

            // Mirrors the row pass for columns, testing the spread in Y and taking the first free
            // circle's X as the fixed coordinate.
            System.Action collectVerticalTracks = () =>
            {
                foreach (var bucket in xBuckets)
                {
                    System.Collections.Generic.List<int> free = new System.Collections.Generic.List<int>();
                    foreach (int idx in bucket.Value)
                    {
                        if (!usedIndices.Contains(idx)) free.Add(idx);
                    }
                    if (free.Count < 2) continue;

                    double minY = double.MaxValue;
                    double maxY = double.MinValue;
                    foreach (int idx in free)
                    {
                        minY = System.Math.Min(minY, list3[idx].CenterY);
                        maxY = System.Math.Max(maxY, list3[idx].CenterY);
                    }
                    if (maxY - minY > 30.0)
                    {
                        tracks.Add(new DynamicHoleTrack { IsHorizontal = false, FixedCoord = list3[free[0]].CenterX, CircleIndices = free });
                        foreach (int idx in free) usedIndices.Add(idx);
                    }
                }
            };

            if (preferHorizontal)
            {
                collectHorizontalTracks();
                collectVerticalTracks();
            }
            else
            {
                collectVerticalTracks();
                collectHorizontalTracks();
            }

            // Remaining single circles become one-hole tracks along the longer side
            foreach (int idx in candidateCircleIndices)
            {
                if (usedIndices.Contains(idx)) continue;
                DxfEntity circle = list3[idx];
                if (preferHorizontal)
                {
                    tracks.Add(new DynamicHoleTrack { IsHorizontal = true, FixedCoord = circle.CenterY, CircleIndices = new System.Collections.Generic.List<int> { idx } });
                }
                else
                {
                    tracks.Add(new DynamicHoleTrack { IsHorizontal = false, FixedCoord = circle.CenterX, CircleIndices = new System.Collections.Generic.List<int> { idx } });
                }
                usedIndices.Add(idx);
            }

            foreach (DynamicHoleTrack track in tracks)
            {
                // Every candidate now belongs to some track, so this marks all of them as handled
                // for the caller.
                foreach (int idx in track.CircleIndices) dynamicArrayHandledCircleIndices.Add(idx);
            }

            System.Collections.Generic.List<DynamicHoleTrack> horizontalTracks = new System.Collections.Generic.List<DynamicHoleTrack>();
            System.Collections.Generic.List<DynamicHoleTrack> verticalTracks = new System.Collections.Generic.List<DynamicHoleTrack>();
            foreach (DynamicHoleTrack track in tracks)
            {
                if (track.IsHorizontal) horizontalTracks.Add(track);
                else verticalTracks.Add(track);
            }

            // Handles all tracks of one direction. The cross values describe the axis across the
            // tracks, and the track values describe the axis along them. For horizontal tracks the
            // cross axis is Y, and positions along the track run in X from outlineMinX.
            System.Action<System.Collections.Generic.List<DynamicHoleTrack>, bool> processGroup = (group, isHoriz) =>
            {
                if (group.Count == 0) return;
                // Sorting by fixed coordinate keeps interior tracks in order, so consecutive
                // differences below are pitches.
                group.Sort((a, b) => a.FixedCoord.CompareTo(b.FixedCoord));

                double crossMin = isHoriz ? outlineMinY : outlineMinX;
                double crossMax = isHoriz ? outlineMaxY : outlineMaxX;
                double crossOrigL = isHoriz ? origH : origW;
                double crossNewL = isHoriz ? newH : newW;
                double trackOrigL = isHoriz ? origW : origH;
                double trackNewL = isHoriz ? newW : newH;
                double trackMin = isHoriz ? outlineMinX : outlineMinY;

                // Maps a track's fixed coordinate across the part. It stays unchanged if the cross
                // length changes by under 0.5. It moves to the new centre if it was within 4 units
                // or 3% of the old centre, and otherwise keeps its distance from the nearer edge.
                // Example: cross length 400 growing to 600, a track 350 from the min edge is 50
                // from the far edge, so it moves to 550.
                System.Func<DynamicHoleTrack, double> mapCrossCoord = track =>
                {
                    double relative = track.FixedCoord - crossMin;
                    double distCenter = System.Math.Abs(relative - crossOrigL / 2.0);
                    bool isCentered = distCenter <= 4.0 || distCenter <= crossOrigL * 0.03;
                    if (System.Math.Abs(crossNewL - crossOrigL) < 0.5) return track.FixedCoord;
                    if (isCentered) return crossMin + crossNewL / 2.0;
                    bool isFarSide = relative > crossOrigL / 2.0;
                    return isFarSide ? crossMin + crossNewL - (crossOrigL - relative) : crossMin + relative;
                };

                // Turns one track's clusters into CIRCLE entities at the given cross coordinate.
                // All holes take the first cluster's radius and layer, with CNC_OUTLINE when that
                // layer is null. Positions from GetTrackHolePositions are shifted by trackMin back
                // into drawing coordinates.
                System.Action<System.Collections.Generic.List<DynamicHoleCluster>, double> emitClusters = (clusters, crossCoord) =>
                {
                    if (clusters.Count == 0) return;
                    double radius = clusters[0].Radius;
                    string layer = clusters[0].Layer ?? "CNC_OUTLINE";
                    foreach (double pos in GetTrackHolePositions(clusters, trackOrigL, trackNewL, radius))
                    {
                        dynamicallyGeneratedHoles.Add(new DxfEntity
                        {
                            Type = "CIRCLE",
                            CenterX = isHoriz ? trackMin + pos : crossCoord,
                            CenterY = isHoriz ? crossCoord : trackMin + pos,
                            Radius = radius,
                            Layer = layer
                        });
                    }
                };

                // Tracks within 40 units of an edge stay anchored; the others may be repeated at their pitch
                System.Collections.Generic.List<DynamicHoleTrack> edgeTracks = new System.Collections.Generic.List<DynamicHoleTrack>();
                // Edge and interior are judged against the original outline extents, not the width
                // and height arguments.
                System.Collections.Generic.List<DynamicHoleTrack> interiorTracks = new System.Collections.Generic.List<DynamicHoleTrack>();
                foreach (DynamicHoleTrack track in group)
                {
                    double distToMin = track.FixedCoord - crossMin;
                    double distToMax = crossMax - track.FixedCoord;
                    if (distToMin <= 40.0 || distToMax <= 40.0) edgeTracks.Add(track);
                    else interiorTracks.Add(track);
                }

                // interiorPitch is the median spacing between neighbouring interior tracks, taking
                // the upper middle value for an even count. With fewer than two interior tracks it
                // stays 0, which disables repetition.
                double interiorPitch = 0.0;
                if (interiorTracks.Count >= 2)
                {
                    System.Collections.Generic.List<double> pitches = new System.Collections.Generic.List<double>();
                    for (int i = 0; i < interiorTracks.Count - 1; i++)
                    {
                        pitches.Add(interiorTracks[i + 1].FixedCoord - interiorTracks[i].FixedCoord);
                    }
                    pitches.Sort();
                    interiorPitch = pitches[pitches.Count / 2];
                }

                // Edge tracks are emitted once each at their mapped cross coordinate, whether or
                // not interior rows repeat.
                foreach (DynamicHoleTrack track in edgeTracks)
                {
                    double crossCoord = mapCrossCoord(track);
                    emitClusters(FormDynamicHoleClusters(track, list3, outlineMinX, outlineMinY), crossCoord);
                }

                // Rows repeat only when the pitch exceeds 40. The span between the first and last
                // interior row is rebuilt from the new cross length minus both original end gaps.
                // A span of zero or less emits no interior rows at all.
                bool usePitch = interiorTracks.Count >= 2 && interiorPitch > 40.0;
                if (usePitch)
                {
                    double startGap = interiorTracks[0].FixedCoord - crossMin;
                    double endGap = crossMax - interiorTracks[interiorTracks.Count - 1].FixedCoord;
                    double span = crossNewL - endGap - startGap;
                    if (span > 0.0)
                    {
                        // Example: interior rows at 100, 200 and 300 on a cross length of 400
                        // growing to 600 give startGap 100, endGap 100, span 400, pitch 100 and 4
                        // rows. That produces five rows, at 100 through 500 from crossMin. Rows
                        // are dropped while their spacing is under 50.
                        int rows = System.Math.Max(1, (int)System.Math.Round(span / interiorPitch));
                        double minRowGap = 50.0;
                        while (rows > 1 && span / rows < minRowGap) rows--;
                        double rowGap = span / rows;

                        // Each interior track is clustered once and reused as the template for
                        // every row drawn from it.
                        System.Collections.Generic.List<System.Collections.Generic.List<DynamicHoleCluster>> rowClusters = new System.Collections.Generic.List<System.Collections.Generic.List<DynamicHoleCluster>>();
                        foreach (DynamicHoleTrack track in interiorTracks)
                        {
                            rowClusters.Add(FormDynamicHoleClusters(track, list3, outlineMinX, outlineMinY));
                        }

                        // If the first two interior rows hold different numbers of holes, the
                        // output alternates between those two templates. Otherwise the rows cycle
                        // through all interior templates in order. Index r%2 always exists because
                        // this path needs at least two interior tracks.
                        bool alternatePattern = interiorTracks[0].CircleIndices.Count != interiorTracks[1].CircleIndices.Count;
                        for (int r = 0; r <= rows; r++)
                        {
                            double crossCoord = crossMin + startGap + r * rowGap;
                            int templateIndex = alternatePattern ? r % 2 : r % interiorTracks.Count;
                            emitClusters(rowClusters[templateIndex], crossCoord);
                        }
                    }
                }
                else
                {
                    // Without a usable pitch, each interior track is emitted once at its mapped
                    // cross coordinate.
                    foreach (DynamicHoleTrack track in interiorTracks)
                    {
                        double crossCoord = mapCrossCoord(track);
                        emitClusters(FormDynamicHoleClusters(track, list3, outlineMinX, outlineMinY), crossCoord);
                    }
                }
            };

            // Horizontal tracks are emitted before vertical ones, so generated circles appear in
            // the caller's list in that order.
            processGroup(horizontalTracks, true);
            processGroup(verticalTracks, false);
        }
    }
}
