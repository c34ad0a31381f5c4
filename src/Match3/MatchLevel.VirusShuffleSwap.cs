/*
 * Handles the parts of a match-3 level that change the field as a whole: virus spread, shuffling,
 * swapping and wrong-swap feedback, score popups, layer visibility, freezing and clearing every
 * cell. PopulateVirus spreads at most one virus into a neighbouring cell per call. It then records
 * both virus families in StopVirusPopulate, which keeps them from spreading again until
 * UnstopAllVirusFamily clears the list. StopVirusFamily and SlippingEtty add families to the same
 * list and switch matching elements to their WonderSprite. UnstopAllVirusFamily puts back the
 * DefaultSprite. Every swap or move animation adds one to SwappedElementsCount when it starts and
 * subtracts one when it ends, so a non-zero count means element tweens are still running.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using DG.Tweening;
using Farfalla;
using System;
using System.Globalization;

namespace Match3
{
    /// <summary>
    /// Класс, на котором как не странно, создается таковой уровень игры.
    /// </summary>
    public partial class MatchLevel : MonoBehaviour
    {
        /// <summary>
        /// Перемешиваение.
        /// </summary>
        public bool Shufling { get; set; }

        /// <summary>
        /// Заморозить ячейки.
        /// </summary>
        public void FreezeField()
        {
            // Sets Freeze on every cell that ForEachCells visits. UnfreezeField is the matching
            // call that clears it.
            ForEachCells(cls => {
                cls.Freeze = true;
            });
        }

        /// <summary>
        /// Разморозить ячейки.
        /// </summary>
        public void UnfreezeField()
        {
            // Clears the Freeze flag set by FreezeField on every visited cell.
            ForEachCells(cls => {
                cls.Freeze = false;
            });
        }

        /// <summary>
        /// Monsters
        /// </summary>
        /// <returns></returns>
        public List<Monster> GetMonsters()
        {
            // Passing true makes GetComponentsInChildren also return Monster components on
            // inactive child objects. The result is a new list on every call.
            return gameObject.GetComponentsInChildren<Monster>(true).ToList();
        }

        /// <summary>
        /// Вывод информации для отладки
        /// </summary>
        private void OnGUI()
        {
            // Unity calls OnGUI for each GUI event, so this debug output is redrawn every frame
            // while the component is enabled.
            Addons.OnGUI();
        }

        /// <summary>
        /// Размножение вируса.
        /// </summary>
        /// <returns></returns>
        public bool PopulateVirus()
        {
            // Если не закончено падение объектов
            if (FallingNumber > 1)
            {
                // Spreading is refused while more than one fall is counted. With FallingNumber at
                // 0 or 1 the method goes on.
                return false;
            }

            // Бренчание
            MatchCell randomCell = null;
            // Stays -1 until a usable neighbour is found. The checks after both search loops rely
            // on this sentinel.
            int virusId = -1;

            // Keeps only cells that hold at least one virus element whose own family and whose
            // generating family are both absent from StopVirusPopulate.
            var allVirusFamily = SelectCells(cls => cls.Elements.Any(elm => elm.Virus && 
                !StopVirusPopulate.Contains(elm.VirusFamily) &&
                !StopVirusPopulate.Contains(elm.GeneratedWithVirus)
                )).ToList();

            // No cell has an unstopped virus, so nothing can spread this turn.
            if (allVirusFamily.Count == 0)
            {
                return false;
            }

            // Создаем списки вирусов
            List<MatchElement> virusesBreak = new List<MatchElement>();
            // Unbreakable viruses go in one list and breakable ones in the other. The unbreakable
            // list is searched first, so it has priority.
            List<MatchElement> virusesUnbreak = new List<MatchElement>();
            
            // Дискриминатор
            var candidatesForDistribute = allVirusFamily.SelectMany(matchCell => matchCell.Elements, (matchCell, elm) => new { matchCell, elm})
                .Where(a => a.elm.Virus && a.elm.VirusSpawn.Count > 0).Select(a => a.elm);
            
            // The stop-list filter was applied per cell. Here every virus element in a selected
            // cell that has at least one VirusSpawn id becomes a candidate.
            foreach (var elm in candidatesForDistribute)
            {
                if (elm.Unbreak)
                {
                    virusesUnbreak.Add(elm);
                }
                else
                {
                    virusesBreak.Add(elm);
                }
            }
            
            // gen virus
            MatchElement virusSelected = null;

            // Tries unbreakable viruses in random order. A virus that finds no valid cross
            // neighbour is removed, so each one is tried at most once and the loop always ends.
            while (virusesUnbreak.Count > 0)
            {
                // Выбор вируса случайный
                virusSelected = RandomHelper.Any(virusesUnbreak);
                
                // Unbreakable viruses only look at the cross neighbours, even when
                // VirusDiagonalSpawn is set.
                foreach (var neighbor in virusSelected.Cell.NeighborsCross)
                {
                    if (neighbor == null || !neighbor.IsEnabled)
                    {
                        // Missing neighbours at the field edge and disabled cells can never
                        // receive a virus.
                        continue;
                    }
                    // occupateEmpty
                    if (neighbor.IsEmpty && !virusSelected.VirusOccupateEmpty)
                    {
                        // An empty neighbour can be taken only by a virus whose VirusOccupateEmpty
                        // is true.
                        continue;
                    }
                    // Нет более приоритетных слоев
                    if (neighbor.Elements.Any(elm =>
                        elm.Layer == FieldLayersType.LockedVirus ||
                        elm.Layer == FieldLayersType.Special ||
                        elm.Antivirus))
                    {
                        // A neighbour that already holds a locked virus, a special-layer element
                        // or an antivirus element is never taken.
                        continue;
                    }
                    // The first valid neighbour in the array's order wins. The neighbours
                    // themselves are not shuffled.
                    randomCell = neighbor;
                    // The spawned element id is picked at random from the source virus's
                    // VirusSpawn list, which was checked to be non-empty.
                    virusId = RandomHelper.Any(virusSelected.VirusSpawn);
                    break;
                }

                // A neighbour was found, so the search stops with this virus and this cell chosen.
                if (virusId >= 0)
                {
                    break;
                }
                // Drops a virus that had no valid neighbour so the next random pick cannot choose
                // it again.
                virusesUnbreak.Remove(virusSelected);
            }

            // Если ничего не выбрано
            if (virusId < 0)
            {   // Среди зараженных визьмем вирус
                // Breakable viruses are searched only when no unbreakable virus could spread. The
                // skip rules are the same as above.
                while (virusesBreak.Count > 0)
                {
                    // Выбор вируса случайный
                    virusSelected = RandomHelper.Any(virusesBreak);
                    // Filled just below, either with the four cross neighbours or with the full
                    // neighbour set.
                    MatchCell[] neighbours = null;
                    
                    // Выбор направления соседа
                    if (!virusSelected.VirusDiagonalSpawn)
                    {
                        // Without VirusDiagonalSpawn the virus spreads only horizontally or
                        // vertically.
                        neighbours = virusSelected.Cell.NeighborsCross;
                    }
                    else
                    {
                        // With VirusDiagonalSpawn the full Neighbors array is searched, which
                        // includes the diagonals.
                        neighbours = virusSelected.Cell.Neighbors;
                    }

                    foreach (var neighbor in neighbours)
                    {
                        // Same edge and disabled-cell rule as in the unbreakable search.
                        if (neighbor == null || !neighbor.IsEnabled)
                        {
                            continue;
                        }
                        // occupateEmpty
                        if (neighbor.IsEmpty && !virusSelected.VirusOccupateEmpty)
                        {
                            // Empty cells are skipped unless this virus may occupy them.
                            continue;
                        }
                        // Нет более приоритетных слоев
                        if (neighbor.Elements.Any(elm =>
                            elm.Layer == FieldLayersType.LockedVirus ||
                            elm.Layer == FieldLayersType.Special ||
                            elm.Antivirus))
                        {
                            // Cells holding a locked virus, a special element or an antivirus
                            // element stay protected.
                            continue;
                        }
                        // Takes the first acceptable neighbour and picks one of the virus's spawn
                        // ids at random.
                        randomCell = neighbor;
                        virusId = RandomHelper.Any(virusSelected.VirusSpawn);
                        break;
                    }

                    // Stops the outer loop as soon as a target cell and id exist.
                    if (virusId >= 0)
                    {
                        break;
                    }
                    // Removes a virus with no usable neighbour so the loop always ends.
                    virusesBreak.Remove(virusSelected);
                }
            }

            // Не найдено ничего
            if (virusId < 0 || randomCell == null)
            {
                // Neither list produced a target, so the field is left untouched.
                return false;
            }

            // 1) Если клетка не пуста, то уничтожить (если вирус имеет это свойство). 
            var elementPrefab = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == virusId);
            // The spawn id has no prefab in the global element pool, so nothing is created and the
            // call reports failure.
            if (elementPrefab == null)
            {
                // Nothing has been changed yet at this point, so returning false leaves the field
                // as it was.
                return false;
            }
            // Only prefabs marked VirusCleanCell clear the target first, and then only its
            // Gameplay-layer elements. The other layers stay.
            if (elementPrefab.VirusCleanCell)
            {
                // This removal must run before CreateElementImmediately so the new virus does not
                // share the cell with the old gameplay piece.
                randomCell.ElementsDestroy(elm => elm.Layer == FieldLayersType.Gameplay);
            }
            // 2) Создать новя клетку. 
            MatchElement prefab = randomCell.CreateElementImmediately(virusId, virusSelected.VirusFamily);
            
            // The new virus starts at zero width and height. The tween below grows it to full size
            // over one second with a bouncing ease.
            prefab.transform.localScale = new Vector3(0, 0, 1);
            prefab.transform.DOScale(new Vector3(1, 1, 1), 1).SetEase(Ease.OutBounce).Play();
            // Gives the spawned virus a fixed score bonus of 20.
            prefab.ScoreBonus = 20;

            // 3) Добавляем в списки останоки мутации.
            StopVirusPopulate.Add(virusSelected.VirusFamily);
            // Both the source family and the new element's family are stopped. Neither can spread
            // again until UnstopAllVirusFamily clears the list, which limits each family to one
            // spread in that period.
            StopVirusPopulate.Add(prefab.VirusFamily);

            return true;
        }

        /// <summary>
        /// Stops the given virus's family without checking whether it is already in the list. Then,
        /// in each cell, it switches the first element with a WonderSprite of that family to the
        /// WonderSprite. Unlike StopVirusFamily, it does not require the Virus flag or a positive
        /// LevelMoves.
        /// </summary>
        public void SlippingEtty(MatchElement virus)
        {
            // The family id is read once so the lambda below compares every cell against the same
            // value.
            int fam = virus.VirusFamily;
            // The family is added even when it is already present.
            StopVirusPopulate.Add(fam);
            ForEachCells(cell =>
            {
                // Only the first matching element per cell is changed. Further matches in the same
                // cell keep their sprite.
                MatchElement virusWithSuprise = cell.Elements.FirstOrDefault(elm => elm.WonderSprite != null && elm.VirusFamily == fam);

                if (virusWithSuprise != null)
                {
                    // Assumes the element has a SpriteRenderer. The swap is only visual; the
                    // element's data is unchanged.
                    virusWithSuprise.GetComponent<SpriteRenderer>().sprite = virusWithSuprise.WonderSprite;
                }
            });
        }

        /// <summary>
        /// Остановка вируса.
        /// </summary>
        /// <param name="virus">Вирус</param>
        public void StopVirusFamily(MatchElement virus)
        {
            // Запоминаем семью вируса
            int fam = virus.VirusFamily;

            // A negative generating family means this virus was not generated by another one, so
            // that family is not stopped.
            int generatingFamily = virus.GeneratedWithVirus;

            // Выбор
            bool stateChange = false;
            // Stops the virus's own family only if it is not listed yet, so the list gets no
            // duplicates from this method.
            if (!StopVirusPopulate.Contains(fam))
            {
                StopVirusPopulate.Add(fam);
                stateChange = true;
            }

            // Добавляем вирус по которому был
            if (generatingFamily >= 0 && !StopVirusPopulate.Contains(generatingFamily))
            {
                // Also stops the family that produced this virus. This way the parent cannot keep
                // spreading after its offspring is stopped.
                StopVirusPopulate.Add(generatingFamily);
                stateChange = true;
            }

            // When both families were already stopped, the sprite pass below is skipped. Calling
            // this again costs nothing.
            if (!stateChange)
            {
                // Returns before any sprite is touched when neither family was newly added.
                return;
            }

            // Мимика.
            if (SingletonBehaviour<GameGlobals>.Instance.LevelMoves > 0)
            {
                // The sprite switch runs only while LevelMoves is above zero.
                ForEachCells(cell =>
                {
                    // Matches virus elements with a WonderSprite from either the stopped family or
                    // the generating family.
                    MatchElement virusWithSuprise = cell.Elements.FirstOrDefault(elm => elm.Virus && elm.WonderSprite != null && (elm.VirusFamily == fam || elm.VirusFamily == generatingFamily));

                    if (virusWithSuprise != null)
                    {
                        // Changes the look only. Which elements are stopped is decided by
                        // StopVirusPopulate alone.
                        virusWithSuprise.GetComponent<SpriteRenderer>().sprite = virusWithSuprise.WonderSprite;
                    }
                });
            }
        }

        /// <summary>
        /// Сброс остановленных вирусов
        /// </summary>
        public void UnstopAllVirusFamily()
        {
            // Restores DefaultSprite on the first virus with a WonderSprite in each cell, whether
            // or not it had been switched. Then it empties the stop list.
            ForEachCells(cell =>
            {
                MatchElement virusWithSuprise = cell.Elements.FirstOrDefault(elm => elm.Virus && elm.WonderSprite != null);

                if (virusWithSuprise != null)
                {
                    virusWithSuprise.GetComponent<SpriteRenderer>().sprite = virusWithSuprise.DefaultSprite;
                }
            });

            // After this, every virus family may spread again on the next PopulateVirus call.
            StopVirusPopulate.Clear();
        }

        /// <summary>
        /// Add score from moves then break something
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="scoreValue"></param>
        public void AddScore(MatchCell cell, int scoreValue)
        {
            // Zero and negative values add no score and show no popup.
            if (scoreValue < 1)
            {
                return;
            }
            // The same amount goes to both the level total and the global total.
            SingletonBehaviour<GameGlobals>.Instance.LevelScores += scoreValue;
            SingletonBehaviour<GameGlobals>.Instance.GlobalScores += scoreValue;
            
            // A null cell still adds the score, but no floating text is shown.
            if (cell != null)
            {
                // Creates a copy of the LevelMain ScoreBonus template. It needs a MeshRenderer and
                // a TextMesh on the same object.
                var instance = Instantiate(SingletonBehaviour<GameGlobals>.Instance.LevelMain.ScoreBonus);

                if (instance != null)
                {
                    instance.transform.position = cell.BrickPosition;
                    // Sorting order 30 is meant to draw the popup above the field sprites.
                    instance.GetComponent<MeshRenderer>().sortingOrder = 30;
                    // The invariant culture keeps the number format the same on every device
                    // locale.
                    instance.GetComponent<TextMesh>().text = scoreValue.ToString(CultureInfo.InvariantCulture);
                    var el = cell.Element(FieldLayersType.Gameplay);
                    if (el != null)
                    {
                        // The text takes its colour from the cell's Gameplay element, if there is
                        // one. Otherwise the template's colour stays.
                        instance.GetComponent<TextMesh>().color = el.ScoresColor;
                    }

                    // Moves the text 0.5 units up from where it is now, because SetRelative is
                    // used. The duration is RandomHelper.Int(3, 6) tenths of a second, so popups
                    // that appear together finish at slightly different times. When the move ends,
                    // the popup is destroyed.
                    instance.transform.DOLocalMove(new Vector3(0, 0.5f, 0), RandomHelper.Int(3, 6) * 0.1f).SetRelative().SetEase(Ease.OutBack).OnComplete(() =>
                    {
                        DestroyImmediate(instance);
                    })
                    .Play();
                }
            }
        }

        /// <summary>
        /// convert regular in to layer
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static FieldLayersType RegularIntToLayer(int value)
        {
            // Показать только определенный слой
            switch (value)
            {
                // UnderGround
                case 0:
                // Each value from 0 to 4 maps to one layer. For example, VisibleLayer(2, false)
                // hides the Gameplay elements.
                return FieldLayersType.UnderGround;

                // Unbreak
                case 1:
                return FieldLayersType.UnbreakGhost;

                // Gameplay
                case 2:
                return FieldLayersType.Gameplay;

                // Virus
                case 3:
                return FieldLayersType.LockedVirus;

                // Special
                case 4:
                return FieldLayersType.Special;

                default:
                // Any value outside 0 to 4, negative ones included, falls back to Special, the
                // same as 4.
                return FieldLayersType.Special;
            }
        }

        /// <summary>
        /// Visible layer
        /// </summary>
        /// <param name="value"></param>
        public void VisibleLayer(int value, bool visible)
        {
            // The layer and the flag are kept in fields because ForEachCells takes a one-argument
            // callback. They must be set before the pass that reads them.
            _showLayer = RegularIntToLayer(value);
            _visible = visible;
            // Applies the stored layer and visibility to every cell.
            ForEachCells(ShowLayerInternal);
        }

        /// <summary>
        /// show layer each element
        /// </summary>
        /// <param name="cell"></param>
        private void ShowLayerInternal(MatchCell cell)
        {
            // Only the element that cell.Element returns for the chosen layer is changed. Cells
            // with nothing on that layer are skipped.
            var el = cell.Element(_showLayer);
            if (el != null)
            {
                // Only the renderer is toggled. The element stays on the field and keeps working
                // in gameplay.
                el.Renderer.enabled = _visible;
            }
        }
        
        /// <summary>
        /// Уничтожить все элементы: шоубуст черного помидора.
        /// </summary>
        public void DestroyAllElements()
        {
            // Calls ElementsDestroy(false) on every cell.
            ForEachCells(elm => {
                elm.ElementsDestroy(false);
            });
        }
        
#region REFRESH

        /// <summary>
        /// Перемешать все элементы на поле.
        /// </summary>
        public bool Shuffle()
        {
            // Сброс счетчиков
            FallingNumber = 0;
            // Resets the match, fall and auto-fall counters before shuffling.
            MatchNumber = 0;
            AutoFallBrickCount = 0;

            // At most 45 attempts are made. Each failed attempt costs one try, and reaching zero
            // is how the method detects that no playable layout was found.
            int tryForPosibleCombination = 45;

            // Берем все ячейки
            var allCells = SelectCells(null);
            // Выбираем в них все элементы
            List<MatchElement> shuffledElements = allCells.Select(scell => scell.GetShuffled()).Where(selement => selement != null).ToList();

            List<MatchCell> foundCombination = null;
            List<MatchCell> swappedCells = new List<MatchCell>();
            // Attempts build on each other. The field is not restored between them, so each new
            // pass reshuffles the layout the last one left behind.
            while (tryForPosibleCombination > 0)
            {
                // Copies the list so elements can be removed as they are paired, while
                // shuffledElements keeps the full set for the animation.
                List<MatchElement> editList = shuffledElements.ToList();
                // Перемешиваем
                swappedCells.Clear();
                // Removes random pairs and swaps their cells. With an odd count, the last element
                // keeps its cell. For example, 7 elements give 3 swaps and 1 element that does not
                // move.
                while (editList.Count > 1)
                {
                    MatchElement a1 = RandomHelper.Any(editList);
                    editList.Remove(a1);
                    MatchElement a2 = RandomHelper.Any(editList);
                    editList.Remove(a2);

                    // The cells are read before removal, because a1.Cell refers to the new cell
                    // once ElementSet has run.
                    MatchCell aC1 = a1.Cell;
                    MatchCell aC2 = a2.Cell;
                    aC1.RemoveElement(a1);
                    aC2.RemoveElement(a2);
                    aC2.ElementSet(a1);
                    aC1.ElementSet(a2);

                    // a1.Cell and a2.Cell now point to the swapped cells. All cells that changed
                    // are checked below.
                    swappedCells.Add(a1.Cell);
                    swappedCells.Add(a2.Cell);
                }

                editList.Clear();

                // Если есть комбинации, пробуем еще раз.
                bool tryAgain = false;
                foreach (var s in swappedCells)
                {
                    // A non-null result from CombinationNow means a match already exists. That
                    // layout would clear itself at once, so it is rejected.
                    var cmb = CombinationNow(s);
                    if (cmb != null)
                    {
                        // Пробуем перемешать еще раз.
                        tryAgain = true;
                        break;
                    }
                }

                // Rejected layouts use up a try and shuffle again from the current state.
                if (tryAgain)
                {
                    tryForPosibleCombination--;
                    continue;
                }

                foreach (var s in swappedCells)
                {
                    // Looks for a possible move. More than two cells in the result counts as a
                    // playable layout.
                    foundCombination = CombinationIsPosible(s);

                    if (foundCombination != null && foundCombination.Count > 2)
                    {
                        tryAgain = true;
                        break;
                    }
                }

                // Нет, толко хорошие, выходим
                if (tryAgain)
                {
                    // Stops at the first layout that has no ready match but does have at least one
                    // possible move.
                    break;
                }

                // A layout with no possible move also uses up a try.
                tryForPosibleCombination--;
            }

            // With fewer than two shufflable elements, swappedCells stays empty and no attempt can
            // succeed, so this branch is skipped.
            if (foundCombination != null && foundCombination.Count > 2)
            {
                // Only the first element's tween gets the completion callback. All the flights run
                // at once, so that callback clears Shufling when they end.
                Tweener ts = null;
                foreach (var s in shuffledElements)
                {
                    if (ts == null)
                    {
                        // Each element flies from its old spot to the BrickPosition of its new
                        // cell.
                        ts = s.FlayTo(s.Cell.BrickPosition);
                    }
                    else
                    {
                        s.FlayTo(s.Cell.BrickPosition);
                    }
                }

                if (ts != null)
                {
                    // Shufling is cleared only here, when the animation ends. It is also cleared
                    // in the failure branch below.
                    ts.OnComplete(() => {
                        Shufling = false;
                    });
                }
            }
            else if (tryForPosibleCombination == 0)
            {
                // All tries are used up without a playable layout. The level is marked as having
                // no possible move, and the caller gets false. The elements stay in their last
                // shuffled cells.
                LoseMoveInposible = true;
                Shufling = false;
                return false;
            }

            // Если задано
            if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleShufle != null)
            {
                // The shuffle particle is placed at a fixed world point, three units below the
                // camera-independent origin's vertical zero.
                GameObject particles = Instantiate(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleShufle);
                particles.transform.position = new Vector3(0, -2, 0);
            }

            // Sound and particles play only on success. The failure branch returns before reaching
            // them.
            SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundShuffle);

            return true;
        }
        
        /// <summary>
        /// Создать элемент в пустой клетке
        /// </summary>
        /// <param name="cell">Клетку</param>
        static void CreateInEmty(MatchCell cell)
        {
            // Не проверку если клетка не пуста или не активна.
            if (!cell.IsEnabled || !cell.IsEmptyOrGhost)
            {
                // Only enabled cells that are empty or hold a ghost get a new element.
                return;
            }

            // Получаем тестовый из уровня.
            var element = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GenerateElement(cell);

            // GenerateElement may return null. In that case the cell is left as it is.
            if (element != null)
            {
                // Вставляем копией
                cell.ElementSet(element);
                // Выставляем позицию объекта
                element.transform.position = cell.BrickPosition;
                // Регистрируем элемент
                SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.RegisterElement(element);

                // Делаем апдейт состояния.
                SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.IsFieldDirty = true;
            }
        }

        /// <summary>
        /// Перемешать все элементы на поле.
        /// </summary>
        void SilentShuffle()
        {
            // Сброс счетчиков
            FallingNumber = 0;
            // Does the same reset and pair-swap search as Shuffle, but with 25 tries, no
            // animation, no sound and no result.
            MatchNumber = 0;
            AutoFallBrickCount = 0;

            // Fewer attempts than Shuffle. When they run out, the last layout is kept and nothing
            // is flagged.
            int tryForPosibleCombination = 25;

            // Берем все ячейки
            var allCells = SelectCells(null);
            // Выбираем в них все элементы
            List<MatchElement> shuffledElements = allCells.Select(scell => scell.GetShuffled()).Where(selement => selement != null).ToList();

            List<MatchCell> foundCombination = null;
            List<MatchCell> swappedCells = new List<MatchCell>();
            while (tryForPosibleCombination > 0)
            {
                // Works on a fresh copy on each attempt so shuffledElements keeps every element
                // for the placement at the end.
                List<MatchElement> editList = shuffledElements.ToList();
                // Перемешиваем
                swappedCells.Clear();
                // Random pairs swap cells here exactly as in Shuffle. An odd element out keeps its
                // cell.
                while (editList.Count > 1)
                {
                    MatchElement a1 = RandomHelper.Any(editList);
                    editList.Remove(a1);
                    MatchElement a2 = RandomHelper.Any(editList);
                    editList.Remove(a2);

                    // The cells are taken before the swap, because Cell changes once ElementSet
                    // has run.
                    MatchCell aC1 = a1.Cell;
                    MatchCell aC2 = a2.Cell;
                    aC1.RemoveElement(a1);
                    aC2.RemoveElement(a2);
                    aC2.ElementSet(a1);
                    aC1.ElementSet(a2);

                    swappedCells.Add(a1.Cell);
                    swappedCells.Add(a2.Cell);
                }

                editList.Clear();

                // Если есть комбинации, пробуем еще раз.
                bool tryAgain = false;
                // A layout with a ready-made match is rejected and shuffled again.
                foreach (var s in swappedCells)
                {
                    var cmb = CombinationNow(s);
                    if (cmb != null)
                    {
                        // Пробуем перемешать еще раз.
                        tryAgain = true;
                        break;
                    }
                }

                if (tryAgain)
                {
                    tryForPosibleCombination--;
                    continue;
                }

                // Accepts the layout once any changed cell gives a possible combination of more
                // than two cells.
                foreach (var s in swappedCells)
                {
                    foundCombination = CombinationIsPosible(s);

                    if (foundCombination != null && foundCombination.Count > 2)
                    {
                        tryAgain = true;
                        break;
                    }
                }

                // Нет, толко хорошие, выходим
                if (tryAgain)
                {
                    break;
                }

                tryForPosibleCombination--;
            }

            // Places every element straight on its cell's BrickPosition with no tween. Shufling
            // and SwappedElementsCount are not touched.
            foreach (var s in shuffledElements)
            {
                s.transform.position = s.Cell.BrickPosition;
            }
        }
#endregion

        /// <summary>
        /// Количество элементов которые разменивают сейчас
        /// </summary>
        [HideInInspector] public int SwappedElementsCount { get; set; }
        
        /// <summary>
        /// 1) Поменять местами два элемента (визуально). 
        /// 2) По окончании операции CellElementSwap.
        /// </summary>
        /// <param name="cell1"></param>
        /// <param name="cell2"></param>
        /// <returns></returns>
        public Tweener SwapElements(MatchCell cell1, MatchCell cell2)
        {
            // Both cells must hold a Gameplay element. The swap and the tweens below use the
            // removed elements without a null check.
            MatchElement s1 = cell1.ElementRemove(FieldLayersType.Gameplay);
            MatchElement s2 = cell2.ElementRemove(FieldLayersType.Gameplay);
            s1.transform.localScale = Vector3.one;
            s2.transform.localScale = Vector3.one;

            // Each element is set into the other cell before the tweens start, so the field data
            // already shows the swap while the pieces are still moving.
            cell1.ElementSet(s2);
            cell2.ElementSet(s1);

            MatchElement cell1Element = cell1.Element(FieldLayersType.Gameplay);
            MatchElement cell2Element = cell2.Element(FieldLayersType.Gameplay);

            // Both tweens last 0.2 s. Only the second one is returned and given the completion
            // callback.
            cell1Element.transform.DOMove(cell1.BrickPosition, 0.2f).Play();
            Tweener ts = cell2Element.transform.DOMove(cell2.BrickPosition, 0.2f).Play();

            // SwapComplete is where SwappedElementsCount goes back down after the increase below.
            ts.OnComplete(() => {
                SwapComplete(cell1Element, cell2Element);
            });

            // Counts this swap as running until SwapComplete runs on the tween's end.
            SwappedElementsCount++;

            // Both cells get the same unscaled real time, which keeps running while Time.timeScale
            // is changed.
            cell1.LastChangeTime = Time.realtimeSinceStartup;
            cell2.LastChangeTime = Time.realtimeSinceStartup;
            
            // Если задано
            if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAfterSwap != null)
            {
                // The swap particle appears at each cell's transform position. Both checks test
                // the same prefab.
                Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAfterSwap, cell1.transform.position);
            }
            if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAfterSwap != null)
            {
                Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAfterSwap, cell2.transform.position);
            }
            return ts;
        }

        /// <summary>
        /// Быстрый перемеж для анализа
        /// </summary>
        /// <param name="cell1"></param>
        /// <param name="cell2"></param>
        /// <param name="element">Default null</param>
        public MatchElement MoveFast(MatchCell cell1, MatchCell cell2, MatchElement element)
        {
            // Takes cell2's Gameplay element out and returns it without placing it anywhere. The
            // caller owns the returned element.
            MatchElement s2 = cell2.ElementRemove(FieldLayersType.Gameplay);
            if (element == null)
            {
                // With a null element argument, cell1's Gameplay element is the one that moves.
                element = cell1.ElementRemove(FieldLayersType.Gameplay);
            }
            element.transform.localScale = Vector3.one;

            // The data move happens at once. Only the visual position follows the tween.
            cell2.ElementSet(element);

            float delta = Vector3.Distance(cell1.BrickPosition, cell2.BrickPosition);

            // A move longer than one cell's size hides the element while it travels. For example,
            // with CellScale 1, moving two cells apart covers distance 2, so the element is hidden
            // and shown again when the tween ends.
            if (delta > MatchCell.CellScale)
            {
                element.IsVisible = false;
            }

            var tw = element.transform.DOMove(cell2.BrickPosition, 0.2f).Play();
            tw.OnComplete(() => {
                // Balances the increase below once the 0.2 s move finishes.
                SwappedElementsCount--;
                if (delta > MatchCell.CellScale)
                {
                    element.IsVisible = true;
                }
            });

            // Counts the move as running until its tween ends.
            SwappedElementsCount++;

            cell1.LastChangeTime = Time.realtimeSinceStartup;
            cell2.LastChangeTime = Time.realtimeSinceStartup;
            // The removed element may be null if cell2 had no Gameplay element.
            return s2;
        }

        /// <summary>
        /// Сообщить о том, что перемещение элементов на поле закончилось.
        /// 1) Разрушить цель, если были пойманы два элемента.
        /// </summary>
        private void SwapComplete(MatchElement elm1, MatchElement elm2)
        {
            // Признаем перемещение элемента
            SwappedElementsCount--;

            // Дестроим все что нужно.
            if (elm1 != null)
            {
                // Each element that arrived checks its new cell. SwapComplete accepts null for
                // either element.
                elm1.CheckAndDestroyDestination();
            }
            if (elm2 != null)
            {
                elm2.CheckAndDestroyDestination();
            }
        }
        
        /// <summary>
        /// 1) Делаем соединение с сообщением о том, что соединения нет.
        /// </summary>
        /// <param name="cell1"></param>
        /// <param name="cell2"></param>
        public void SwapElementsWrong(MatchCell cell1, MatchCell cell2)
        {
            // The wrong-move sound plays in every case, even when both cells are empty.
            SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundWrongMath);
            var s1 = cell1.ElementUp;
            var s2 = cell2.ElementUp;

            // When only one side has an element, that element plays its wrong-move animation.
            // SwappedElementsCount does not change in this case.
            if (s1 == null && s2 != null)
            {
                s2.PlayWrong();
                return;
            }

            if (s2 == null && s1 != null)
            {
                s1.PlayWrong();
                return;
            }

            // s2 is also null here, because the two checks above cover every case where exactly
            // one side is null.
            if (s1 == null)
            {
                return;
            }

            // Raised once for the wrong-swap animation. Every path after this lowers it exactly
            // once, through a completion callback.
            SwappedElementsCount++;
            // A first element that is a locked virus, cannot fall, cannot break or is blocked
            // makes the other element play the wrong animation. The pair is not swapped visually.
            if (s1.Layer == FieldLayersType.LockedVirus || !s1.FallDown || s1.Unbreak || s1.BlockMove)
            {
                s2.PlayWrong().OnComplete(() => {
                    SwappedElementsCount--;
                });
                return;
            }
            // Same rule for the second element: the movable side wobbles and the counter drops
            // when it finishes.
            if (s2.Layer == FieldLayersType.LockedVirus || !s2.FallDown || s2.Unbreak || s2.BlockMove)
            {
                s1.PlayWrong().OnComplete(() => {
                    SwappedElementsCount--;
                });
                return;
            }

            // Если задано
            if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAfterSwap != null)
            {
                // Unlike SwapElements, both particles are spawned under one check.
                Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAfterSwap, cell1.transform.position);
                Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAfterSwap, cell2.transform.position);
            }
            
            // Yoyo with two loops sends each element to the other cell and back. The cells'
            // contents never change.
            s1.transform.DOMove(cell2.BrickPosition, 0.2f).SetLoops(2, LoopType.Yoyo).Play().OnComplete(() => {
                SwappedElementsCount--;
            });
            // Only the s1 tween lowers the counter. Both tweens have the same timing, so they end
            // together.
            s2.transform.DOMove(cell1.BrickPosition, 0.2f).SetLoops(2, LoopType.Yoyo).Play();
        }

        /// <summary>
        /// Ячейка уровня, выступающая в роли первой выбранной.
        /// </summary>
        [HideInInspector]
        public MatchCell PrimaryCell { get; set; }

        /// <summary>
        /// Ячейка уровня, выступающая в роли второй выбранной.
        /// </summary>
        [HideInInspector]
        public MatchCell SecondaryCell { get; set; }

        /// <summary>
        /// Ячейки, которые могут создать совпадение.
        /// </summary>
        [HideInInspector]
        public IEnumerable<MatchCell> PosibleCombinations { get; set; }

        /// <summary>
        /// Hidden in the Inspector like the selection properties above.
        /// </summary>
        [HideInInspector] public bool LockUserInput { get; set; }

#region MATCH

        /// <summary>
        /// Количество выполняющихся перемешиваний в данный момент.
        /// </summary>
        [HideInInspector] public int MatchNumber { get; set; }

        /// <summary>
        /// Количество выполняющихся падений в данный момент.
        /// </summary>
        [HideInInspector] public int FallingNumber { get; set; }

        /// <summary>
        /// Количество разбитых подряд фишек при падении.
        /// </summary>
        [HideInInspector] public int AutoFallBrickCount { get; set; }
#endregion
    }
}
