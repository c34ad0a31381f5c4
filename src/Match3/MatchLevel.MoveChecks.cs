/*
 * Finds which moves or neighbouring cells around a board cell would form a match, so hints and
 * move checks can be worked out without changing the board. There are three kinds of check: mutual
 * SpecialRelation pairs between a cell and a cross neighbour; straight runs, built by walking from
 * neighbour to neighbour while each cell's elements list the moving element's InternalId in
 * ClassicRelation; and square shapes read from the _helpQuadMatrix, _helpQuadMatrixAdd and
 * _quadCheckMatrix index tables. CombinationsIsPosible and CheckPosibleCombination run these
 * checks together, and the static walkers keep no state beyond the list they fill. Runs are
 * measured around the cell the element would land on and walk away from where it came from, and
 * Addons can veto moves and combinations.
 */
using Zenrevik;
using static Zenrevik.Directions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Match3 {
    public partial class MatchLevel : MonoBehaviour {
        /// <summary>
        /// Collects every combination for cell: mutual special pairs with cross neighbours, one
        /// quad shape if Addons accepts it, and straight lines for direction values 0, 2, 4 and 6.
        /// Returns null when cell is blocked or has no Gameplay element. It also returns null as
        /// soon as a usable cross neighbour lacks a Gameplay element, even if combinations were
        /// already found. Otherwise it returns a list, which may be empty.
        /// </summary>
        public List<List<MatchCell>> CombinationsIsPosible(MatchCell cell) {
            if(cell == null || !cell.IsEnabled || cell.IsEmptyOrGhost || cell.Elements.Any(elm => elm.BlockCombination || elm.BlockMove || elm.Unbreak || elm.IsDestroyed)) {
                return null;
            }
            var source = cell.Element(FieldLayersType.Gameplay);
            if(source == null) {
                return null;
            }
            var combinations = new List<List<MatchCell>>();
            List<MatchCell> validCombination = null;
            // element holds the same Gameplay element as source, so this lookup and null test
            // repeat the ones above.
            MatchElement element = cell.Element(FieldLayersType.Gameplay);
            if(element == null) {
                return null;
            }
            MatchCell[] neighborsCross = cell.NeighborsCross;
            for(int i = 0; i < neighborsCross.Length; i++) {
                MatchCell item = neighborsCross[i];
                if(item == null || !item.IsEnabled || item.Elements.Any(elm => elm.BlockCombination || elm.BlockMove || elm.Unbreak || elm.IsDestroyed)) {
                    continue;
                }
                MatchElement matchElement = item.Element(FieldLayersType.Gameplay);
                // A usable neighbour with no Gameplay element ends the whole search and drops the
                // pairs added so far.
                if(matchElement == null) {
                    return null;
                }
                // Both elements must list each other's InternalId in SpecialRelation; a relation
                // that goes only one way is skipped.
                if(!element.SpecialRelation.Contains(matchElement.InternalId) || !matchElement.SpecialRelation.Contains(element.InternalId)) {
                    continue;
                }
                combinations.Add(new List<MatchCell> {
                    cell,
                    matchElement.Cell
                });
            }
            // The quad result does not include cell itself and is kept only when Addons approves
            // it.
            validCombination = CheckHelperQuad(cell);
            if(validCombination != null && this.Addons.CombinationIsPossible(validCombination)) {
                combinations.Add(validCombination);
            }
            // index takes 0, 2, 4 and 6, so four direction values are checked and odd values are
            // never passed.
            for(int index = 0; index <= 8 - 2; index += 2) {
                validCombination = CheckHelperStandart(cell, source, (DirectionTypes)index);
                // A line needs at least two partner cells to match with cell, so shorter ones are
                // dropped. cell is appended last, so each line lists its partners first. Example:
                // two matching cells beyond the neighbour give a list of 2, which becomes 3 with
                // cell.
                if(validCombination == null || validCombination.Count < 2) {
                    continue;
                }
                validCombination.Add(cell);
                combinations.Add(validCombination);
            }
            return combinations;
        }
        /// <summary>
        /// Pretends comparer has moved into the neighbour in dir and gathers matching cells around
        /// that neighbour. Along the move axis it walks further in dir; across it walks both
        /// sideways directions and joins the two runs. It never adds the neighbour itself or cell.
        /// Returns null if the neighbour is unusable; otherwise it returns one of the runs, which
        /// can be null or hold fewer than two cells, and the caller filters those out.
        /// </summary>
        public static List<MatchCell> CheckHelperStandart(MatchCell cell, MatchElement comparer, DirectionTypes dir) {
            if(cell == null) {
                return null;
            }
            MatchCell dirCell = cell.Neighbors[(int)dir];
            // dirCell.IsEmptyOrGhost sits inside the lambda, so it only counts when dirCell has at
            // least one element, which the Count test before it already ensures.
            if(dirCell == null || !dirCell.IsEnabled || dirCell.Elements.Count == 0 || dirCell.Elements.Any(elm => elm.BlockMove || elm.Unbreak || elm.IsDestroyed || dirCell.IsEmptyOrGhost)) {
                return null;
            }
            List<MatchCell> standartX;
            List<MatchCell> standartY;
            // For a vertical dir, standartX holds the run continuing in dir and standartY holds
            // the joined left and right runs. For a horizontal dir the roles swap, so standartY is
            // the in-line run.
            if(dir == DirectionTypes.Up || dir == DirectionTypes.Down) {
                standartX = CheckHelperNeighbors(cell.Neighbors[(int)dir], comparer, dir);
                List<MatchCell> builder = CheckHelperNeighbors(cell.Neighbors[(int)dir], comparer, DirectionTypes.Left);
                List<MatchCell> matchCellList2 = CheckHelperNeighbors(cell.Neighbors[(int)dir], comparer, DirectionTypes.Right);
                // The sideways runs are joined only when both exist and are non-empty. Otherwise
                // the non-empty side is used, or the right-hand run as it is, which may be null or
                // empty.
                if(builder != null && builder.Any()) {
                    if(matchCellList2 != null && matchCellList2.Any()) {
                        builder.AddRange(matchCellList2);
                        standartY = builder;
                    } else {
                        standartY = builder;
                    }
                } else {
                    standartY = matchCellList2;
                }
            } else {
                standartY = CheckHelperNeighbors(cell.Neighbors[(int)dir], comparer, dir);
                List<MatchCell> builder = CheckHelperNeighbors(cell.Neighbors[(int)dir], comparer, DirectionTypes.Up);
                List<MatchCell> matchCellList2 = CheckHelperNeighbors(cell.Neighbors[(int)dir], comparer, DirectionTypes.Down);
                if(builder != null && builder.Any()) {
                    if(matchCellList2 != null && matchCellList2.Any()) {
                        builder.AddRange(matchCellList2);
                        standartX = builder;
                    } else {
                        standartX = builder;
                    }
                } else {
                    standartX = matchCellList2;
                }
            }
            List<MatchCell> matchCellList;
            // standartX is used alone when it has two or more cells and standartY does not; when
            // both reach two they are merged, standartY first. Otherwise standartY is returned
            // unfiltered. Example: an in-line run of 1 with cross runs of 1 and 1 gives the
            // two-cell cross list.
            if(standartX != null && standartX.Count > 1) {
                if(standartY != null && standartY.Count > 1) {
                    standartY.AddRange(standartX);
                    matchCellList = standartY;
                } else {
                    matchCellList = standartX;
                }
            } else {
                matchCellList = standartY;
            }
            return matchCellList;
        }
        /// <summary>
        /// Tries each row of _helpQuadMatrix in order and returns the first row whose cells reach
        /// at least four matches, or null if no row does. Row entries 2 and 3 onward index cell's
        /// neighbours and are checked first. Entries 0 and 1 are checked only after more than two
        /// cells match. _helpQuadMatrixAdd gives x/y offsets for two more cells read with CellAt.
        /// cell itself is never added, and cell must not be null.
        /// </summary>
        public List<MatchCell> CheckHelperQuad(MatchCell cell) {
            for(int i = 0; i < _helpQuadMatrix.Length; i++) {
                List<MatchCell> matchCellList = new List<MatchCell>();
                MatchCell neighbor = cell.Neighbors[_helpQuadMatrix[i][2]];
                if(neighbor == null) {
                    continue;
                }
                MatchElement element1 = neighbor.Element(FieldLayersType.Gameplay);
                // A row is skipped when cell already passes the check against the neighbour's
                // element, that is, when cell holds an element with the same InternalId.
                if(ValidateForQuadHelper(cell, element1)) {
                    continue;
                }
                // element1 is the neighbour's own Gameplay element, so this only tests that the
                // neighbour is enabled, not blocked, and related to its own id.
                if(ValidateForQuadHelper(neighbor, element1)) {
                    matchCellList.Add(neighbor);
                }
                for(int index = 3; index < _helpQuadMatrix[i].Length; ++index) {
                    MatchCell cell1 = cell.Neighbors[_helpQuadMatrix[i][index]];
                    if(MatchLevel.ValidateForQuadHelper(cell1, element1)) {
                        matchCellList.Add(cell1);
                    }
                }
                // Entries 0 and 1 are tried only after the first stage finds three matches; with
                // two or fewer the row is abandoned.
                if(matchCellList.Count > 2) {
                    MatchCell cell1 = cell.Neighbors[_helpQuadMatrix[i][0]];
                    MatchCell cell2 = cell.Neighbors[_helpQuadMatrix[i][1]];
                    // Only these two cells go through both overloads, so only they are also
                    // rejected when their top element is on the LockedVirus layer.
                    if(MatchLevel.ValidateForQuadHelper(cell1) && MatchLevel.ValidateForQuadHelper(cell1, element1)) {
                        matchCellList.Add(cell1);
                    }
                    if(MatchLevel.ValidateForQuadHelper(cell2) && MatchLevel.ValidateForQuadHelper(cell2, element1)) {
                        matchCellList.Add(cell2);
                    }
                } else {
                    continue;
                }
                // Example: the neighbour plus two row cells give 3, and entry 0 adds a fourth. The
                // two offset cells are then tried, and the list is returned with 4 to 6 cells. A
                // row that stays at 3 is dropped.
                if(matchCellList.Count > 3) {
                    MatchCell cell3 = this.CellAt(cell.IndX + MatchLevel._helpQuadMatrixAdd[i][0], cell.IndY + MatchLevel._helpQuadMatrixAdd[i][1]);
                    if(MatchLevel.ValidateForQuadHelper(cell3, element1)) {
                        matchCellList.Add(cell3);
                    }
                    MatchCell matchCell = this.CellAt(cell.IndX + MatchLevel._helpQuadMatrixAdd[i][2], cell.IndY + MatchLevel._helpQuadMatrixAdd[i][3]);
                    if(MatchLevel.ValidateForQuadHelper(matchCell, element1)) {
                        matchCellList.Add(matchCell);
                    }
                    return matchCellList;
                }
            }
            return null;
        }
        /// <summary>
        /// Tests whether a cell can take part in a quad. It looks only at the top element for
        /// blockers, then requires a Gameplay element. It rejects a top element that blocks
        /// combinations, is unbreakable without being a ghost, is moving, is destroyed, or lies on
        /// the LockedVirus layer.
        /// </summary>
        public static bool ValidateForQuadHelper(MatchCell cell) {
            if(cell == null || !cell.IsEnabled || cell.IsEmpty) {
                return false;
            }
            MatchElement elementUp = cell.ElementUp;
            if(elementUp.BlockCombination || (elementUp.Unbreak && !elementUp.Ghost) || (elementUp.IsMoved || elementUp.IsDestroyed || elementUp.Layer == FieldLayersType.LockedVirus)) {
                return false;
            }
            MatchElement element = cell.Element(FieldLayersType.Gameplay);
            if(element == null) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Uses the same blockers as the one-argument overload except the LockedVirus layer. It
        /// then requires the Gameplay element to have exactly comparer's InternalId and at least
        /// one element in the cell to list that id in ClassicRelation. A null comparer gives false.
        /// </summary>
        public static bool ValidateForQuadHelper(MatchCell cell, MatchElement comparer) {
            if(cell == null || !cell.IsEnabled || cell.IsEmpty) {
                return false;
            }
            MatchElement elementUp = cell.ElementUp;
            if(elementUp.BlockCombination || (elementUp.Unbreak && !elementUp.Ghost) || (elementUp.IsMoved || elementUp.IsDestroyed)) {
                return false;
            }
            MatchElement element = cell.Element(FieldLayersType.Gameplay);
            if(element == null || comparer == null) {
                return false;
            }
            if(element.InternalId != comparer.InternalId) {
                return false;
            }
            return cell.Elements.Any(elm => elm.ClassicRelation.Contains(comparer.InternalId));
        }
        /// <summary>
        /// Used by CheckMoveQuad. Unlike the helper overloads, it checks every element in the cell
        /// for blockers, not just the top one. It accepts a cell when any Gameplay-layer element
        /// lists comparer's InternalId in ClassicRelation, without needing equal ids. comparer must
        /// be non-null, which CheckMoveQuad makes sure of before calling.
        /// </summary>
        private static bool ValidateForQuad(MatchCell cell, MatchElement comparer) {
            if(cell == null || !cell.IsEnabled || cell.Elements.Any(elm => elm.BlockCombination || (elm.Unbreak && !elm.Ghost) || (elm.IsMoved || elm.IsDestroyed))) {
                return false;
            }
            return cell.Elements.Any(elm => elm != null && elm.Layer == FieldLayersType.Gameplay && elm.ClassicRelation.Contains(comparer.InternalId));
        }
        /// <summary>
        /// Checks the first cell of a run. It rejects a null comparer, a missing or disabled cell,
        /// or a cell holding a combination-blocking or destroyed element, then needs some element
        /// to relate to comparer.
        /// </summary>
        private static bool CheckHelperCell(MatchCell cell, MatchElement comparer) {
            if(comparer == null) {
                return false;
            }
            if(cell == null || !cell.IsEnabled || cell.Elements.Any(elm => elm.BlockCombination || elm.IsDestroyed)) {
                return false;
            }
            return cell.Elements.Any(elm => elm.ClassicRelation.Contains(comparer.InternalId));
        }
        /// <summary>
        /// Starts a run from cell's neighbour in dir, after checking that cell itself is enabled
        /// and not blocked. cell is the landing cell and is not added. Returns null when that first
        /// neighbour fails CheckHelperCell; otherwise the list holds at least that neighbour.
        /// </summary>
        private static List<MatchCell> CheckHelperNeighbors(MatchCell cell, MatchElement comparer, DirectionTypes dir) {
            if(cell == null || !cell.IsEnabled || cell.Elements.Any(elm => elm.BlockCombination || elm.IsDestroyed)) {
                return null;
            }
            MatchCell cell1 = cell.Neighbors[(int)dir];
            if(!MatchLevel.CheckHelperCell(cell1, comparer)) {
                return null;
            }
            List<MatchCell> result = new List<MatchCell>();
            // The walk checks the first neighbour again with CheckMoveCell. A null comparer has
            // already been rejected at this point, and CheckMoveCell depends on that.
            MatchLevel.CheckHelperNeighborsInternal(cell1, comparer, dir, ref result);
            return result;
        }
        /// <summary>
        /// Keeps appending cells in dir while CheckMoveCell passes. A null neighbour at the edge of
        /// the board ends the walk, and the recursion goes as deep as the run is long.
        /// </summary>
        private static void CheckHelperNeighborsInternal(MatchCell cell, MatchElement comparer, DirectionTypes dir, ref List<MatchCell> result) {
            if(!MatchLevel.CheckMoveCell(cell, comparer)) {
                return;
            }
            result.Add(cell);
            MatchLevel.CheckHelperNeighborsInternal(cell.Neighbors[(int)dir], comparer, dir, ref result);
        }
        /// <summary>
        /// Returns the first cross-neighbour pair whose Gameplay elements list each other in
        /// SpecialRelation, as cell followed by the neighbour's cell. Returns null if there is
        /// none, if cell is blocked, or as soon as a usable neighbour has no Gameplay element.
        /// </summary>
        public List<MatchCell> IsSpecialNow(MatchCell cell) {
            if(cell == null || !cell.IsEnabled || cell.Elements.Any(elm => elm.BlockCombination || elm.BlockMove || elm.Unbreak || elm.IsDestroyed)) {
                return null;
            }
            MatchElement element = cell.Element(FieldLayersType.Gameplay);
            if(element == null) {
                return null;
            }
            MatchCell[] neighborsCross = cell.NeighborsCross;
            for(int i = 0; i < neighborsCross.Length; i++) {
                MatchCell item = neighborsCross[i];
                if(item == null || !item.IsEnabled || item.Elements.Any(elm => elm.BlockCombination || elm.BlockMove || elm.Unbreak || elm.IsDestroyed)) {
                    continue;
                }
                MatchElement matchElement = item.Element(FieldLayersType.Gameplay);
                if(matchElement == null) {
                    return null;
                }
                if(element.SpecialRelation.Contains(matchElement.InternalId) && matchElement.SpecialRelation.Contains(element.InternalId)) {
                    return new List<MatchCell> {
                        cell,
                        matchElement.Cell
                    };
                }
            }
            return null;
        }
        /// <summary>
        /// Checks whether moving source toward destination lines up source's Gameplay element with
        /// matching cells, using the same axis rule as CheckHelperStandart. Returns null if Addons
        /// rejects the move or the combination, or if neither run reaches two cells. The result
        /// lists only the matched partner cells; source and the landing cell are not added.
        /// </summary>
        public List<MatchCell> CheckMove(MatchCell source, MatchCell destination) {
            if(!this.Addons.CheckMove(source, destination)) {
                return null;
            }
            // The direction comes from the signs of the BrickPosition difference. When y is near
            // zero, positive x gives Right and anything else gives Left; any other y gives Up or
            // Down. Example: (1, 0) is Right, (0, -1) is Down, (1, 1) is Up, and (0, 0) gives
            // Left.
            Vector2 vector2 = Vector3Helper.XY(destination.BrickPosition - source.BrickPosition);
            DirectionTypes directionTypes;
            if(Mathf.Approximately(vector2.y, 0.0f)) {
                directionTypes = vector2.x > 0.0f ? DirectionTypes.Right : DirectionTypes.Left;
            } else {
                directionTypes = vector2.y > 0.0f ? DirectionTypes.Up : DirectionTypes.Down;
            }
            // A null element makes every run null through CheckHelperCell, and the method then
            // returns null.
            MatchElement element = source.Element(FieldLayersType.Gameplay);
            List<MatchCell> matchCellList;
            List<MatchCell> builderX;
            List<MatchCell> builderY;
            if(directionTypes == DirectionTypes.Up || directionTypes == DirectionTypes.Down) {
                builderX = MatchLevel.CheckMoveNeighbors(source.Neighbors[(int)directionTypes], element, directionTypes);
                List<MatchCell> builder = MatchLevel.CheckMoveNeighbors(source.Neighbors[(int)directionTypes], element, DirectionTypes.Left);
                List<MatchCell> matchCellList2 = MatchLevel.CheckMoveNeighbors(source.Neighbors[(int)directionTypes], element, DirectionTypes.Right);
                if(builder != null && builder.Any()) {
                    if(matchCellList2 != null && matchCellList2.Any()) {
                        builder.AddRange(matchCellList2);
                        builderY = builder;
                    } else {
                        builderY = builder;
                    }
                } else {
                    builderY = matchCellList2;
                }
            } else {
                builderY = MatchLevel.CheckMoveNeighbors(source.Neighbors[(int)directionTypes], element, directionTypes);
                List<MatchCell> builder = MatchLevel.CheckMoveNeighbors(source.Neighbors[(int)directionTypes], element, DirectionTypes.Up);
                List<MatchCell> matchCellList2 = MatchLevel.CheckMoveNeighbors(source.Neighbors[(int)directionTypes], element, DirectionTypes.Down);
                if(builder != null && builder.Any()) {
                    if(matchCellList2 != null && matchCellList2.Any()) {
                        builder.AddRange(matchCellList2);
                        builderX = builder;
                    } else {
                        builderX = builder;
                    }
                } else {
                    builderX = matchCellList2;
                }
            }
            if(builderX != null && builderX.Count > 1) {
                if(builderY != null && builderY.Count > 1) {
                    builderY.AddRange(builderX);
                    matchCellList = builderY;
                } else {
                    matchCellList = builderX;
                }
            } else {
                // Unlike CheckHelperStandart, a short builderY becomes null here, so any list
                // returned has at least two cells.
                matchCellList = builderY != null && builderY.Count > 1 ? builderY : null;
            }
            // Addons is asked only about a combination that was found; a null result skips it.
            if(matchCellList != null && !this.Addons.CombinationIsPossible(matchCellList)) {
                return null;
            }
            return matchCellList;
        }
        /// <summary>
        /// Looks for a square-shaped match when source's element moves into its neighbour in the
        /// swap direction. Offsets come from _quadCheckMatrix for that direction, which needs at
        /// least 22 entries. Two other cell sets are tried: entries 0 to 2 with pairs 3 to 10, then
        /// entries 11 to 13 with pairs 14 to 21. Each set needs all three core cells; the extra
        /// cells are optional, and the last pair is tried only when the pair before it matched.
        /// source is appended last, so a result holds at least four cells.
        /// </summary>
        public static List<MatchCell> CheckMoveQuad(MatchCell source, MatchCell destination) {
            Vector2 vector2 = Vector3Helper.XY(destination.BrickPosition - source.BrickPosition);
            DirectionTypes directionTypes;
            if(Mathf.Approximately(vector2.y, 0.0f)) {
                directionTypes = vector2.x > 0.0f ? DirectionTypes.Right : DirectionTypes.Left;
            } else {
                directionTypes = vector2.y > 0.0f ? DirectionTypes.Up : DirectionTypes.Down;
            }
            MatchCell neighbor = source.Neighbors[(int)directionTypes];
            if(neighbor == null || !neighbor.IsEnabled || neighbor.Elements.Any(elm => elm.BlockCombination || elm.BlockMove)) {
                return null;
            }
            MatchElement element = source.Element(FieldLayersType.Gameplay);
            if(element == null) {
                return null;
            }
            int[] numArray = MatchLevel._quadCheckMatrix[directionTypes];
            List<MatchCell> matchCellList = new List<MatchCell>();
            MatchCell cell1 = neighbor.Neighbors[numArray[0]];
            MatchCell cell2 = neighbor.Neighbors[numArray[1]];
            MatchCell cell3 = neighbor.Neighbors[numArray[2]];
            if(MatchLevel.ValidateForQuad(cell1, element) && MatchLevel.ValidateForQuad(cell2, element) && MatchLevel.ValidateForQuad(cell3, element)) {
                matchCellList.Add(cell1);
                matchCellList.Add(cell2);
                matchCellList.Add(cell3);
                // Extra cells are read relative to the neighbour through the current level from
                // GameGlobals, because the method is static and has no instance.
                MatchCell cell4 = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GetRelativity(neighbor, numArray[3], numArray[4]);
                if(MatchLevel.ValidateForQuad(cell4, element)) {
                    matchCellList.Add(cell4);
                }
                MatchCell cell5 = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GetRelativity(neighbor, numArray[5], numArray[6]);
                if(MatchLevel.ValidateForQuad(cell5, element)) {
                    matchCellList.Add(cell5);
                }
                MatchCell cell6 = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GetRelativity(neighbor, numArray[7], numArray[8]);
                if(MatchLevel.ValidateForQuad(cell6, element)) {
                    matchCellList.Add(cell6);
                    MatchCell cell7 = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GetRelativity(neighbor, numArray[9], numArray[10]);
                    if(MatchLevel.ValidateForQuad(cell7, element)) {
                        matchCellList.Add(cell7);
                    }
                }
                matchCellList.Add(source);
                return matchCellList;
            }
            // Reached only when the first core set failed; if the second set also fails, the
            // result is null.
            MatchCell cell2_1 = neighbor.Neighbors[numArray[11]];
            MatchCell cell3_1 = neighbor.Neighbors[numArray[12]];
            MatchCell cell4_1 = neighbor.Neighbors[numArray[13]];
            if(!MatchLevel.ValidateForQuad(cell2_1, element) || !MatchLevel.ValidateForQuad(cell3_1, element) || !MatchLevel.ValidateForQuad(cell4_1, element)) {
                return null;
            }
            matchCellList.Add(cell2_1);
            matchCellList.Add(cell3_1);
            matchCellList.Add(cell4_1);
            MatchCell cell1_1 = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GetRelativity(neighbor, numArray[14], numArray[15]);
            if(MatchLevel.ValidateForQuad(cell1_1, element)) {
                matchCellList.Add(cell1_1);
            }
            MatchCell cell5_1 = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GetRelativity(neighbor, numArray[16], numArray[17]);
            if(MatchLevel.ValidateForQuad(cell5_1, element)) {
                matchCellList.Add(cell5_1);
            }
            MatchCell cell6_1 = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GetRelativity(neighbor, numArray[18], numArray[19]);
            if(MatchLevel.ValidateForQuad(cell6_1, element)) {
                matchCellList.Add(cell6_1);
                MatchCell cell7 = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GetRelativity(neighbor, numArray[20], numArray[21]);
                if(MatchLevel.ValidateForQuad(cell7, element)) {
                    matchCellList.Add(cell7);
                }
            }
            matchCellList.Add(source);
            return matchCellList;
        }
        /// <summary>
        /// Gathers the cells involved in some move from cell: cross neighbours that form a special
        /// pair, partners in a straight match from CheckMove, and cell itself. A quad found for any
        /// neighbour is returned at once and replaces everything gathered so far; it already
        /// contains cell. Disabled or missing neighbours are skipped.
        /// </summary>
        public IEnumerable<MatchCell> CheckPosibleCombination(MatchCell cell) {
            List<MatchCell> matchCellList = new List<MatchCell>();
            foreach(MatchCell cell1 in cell.NeighborsCross) {
                if(cell1 == null || !cell1.IsEnabled) {
                    continue;
                }
                if(this.CheckMoveSpecials(cell, cell1)) {
                    matchCellList.Add(cell1);
                } else {
                    List<MatchCell> matchCellList2 = MatchLevel.CheckMoveQuad(cell, cell1);
                    if(matchCellList2 != null) {
                        return matchCellList2;
                    }
                    List<MatchCell> collection = this.CheckMove(cell, cell1);
                    if(collection != null) {
                        matchCellList.AddRange(collection);
                        // Remove drops only the first copy of the neighbour, if there is one; the
                        // neighbour is the cell that cell would swap with.
                        matchCellList.Remove(cell1);
                    }
                }
            }
            matchCellList.Add(cell);
            // Distinct is deferred, so duplicates are removed only when the result is enumerated,
            // using MatchCell's default equality.
            return matchCellList.Distinct();
        }
        /// <summary>
        /// Same walk as CheckHelperNeighbors, but the landing cell is rejected for BlockMove
        /// instead of IsDestroyed.
        /// </summary>
        private static List<MatchCell> CheckMoveNeighbors(MatchCell cell, MatchElement comparer, DirectionTypes dir) {
            if(cell == null || !cell.IsEnabled || cell.Elements.Any(elm => elm.BlockCombination || elm.BlockMove)) {
                return null;
            }
            MatchCell cell1 = cell.Neighbors[(int)dir];
            if(!MatchLevel.CheckHelperCell(cell1, comparer)) {
                return null;
            }
            List<MatchCell> result = new List<MatchCell>();
            MatchLevel.CheckMoveNeighborsInternal(cell1, comparer, dir, ref result);
            return result;
        }
        /// <summary>
        /// Appends cells in dir while CheckMoveCell passes and stops at the first cell that fails
        /// or is null.
        /// </summary>
        private static void CheckMoveNeighborsInternal(MatchCell cell, MatchElement comparer, DirectionTypes dir, ref List<MatchCell> result) {
            if(!MatchLevel.CheckMoveCell(cell, comparer)) {
                return;
            }
            result.Add(cell);
            MatchLevel.CheckMoveNeighborsInternal(cell.Neighbors[(int)dir], comparer, dir, ref result);
        }
        /// <summary>
        /// Accepts an enabled cell with no combination-blocking elements when some element lists
        /// comparer's InternalId in ClassicRelation. Unlike CheckHelperCell, it does not reject
        /// destroyed elements. comparer must not be null.
        /// </summary>
        private static bool CheckMoveCell(MatchCell cell, MatchElement comparer) {
            if(cell == null || !cell.IsEnabled || cell.Elements.Any(elm => elm.BlockCombination)) {
                return false;
            }
            foreach(MatchElement matchElement in cell.Elements) {
                if(matchElement.ClassicRelation.Contains(comparer.InternalId)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True only when both cells have Gameplay elements that list each other's InternalId in
        /// SpecialRelation; blockers and enabled state are not checked.
        /// </summary>
        public bool CheckMoveSpecials(MatchCell c1, MatchCell c2) {
            if(c1 == null || c2 == null) {
                return false;
            }
            MatchElement element1 = c1.Element(FieldLayersType.Gameplay);
            MatchElement element2 = c2.Element(FieldLayersType.Gameplay);
            if(element1 == null || element2 == null) {
                return false;
            }
            return element1.SpecialRelation.Contains(element2.InternalId) && element2.SpecialRelation.Contains(element1.InternalId);
        }
    }
}
