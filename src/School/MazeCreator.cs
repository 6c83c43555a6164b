/*
 * Generates a random single-path maze on a rectangular grid of cells and places a chip prefab
 * instance on each cell the path visits. Start builds the cell numbering, the number-to-row/column
 * lookup, the fill flags and the world coordinates, in that order, because InitMapChip and
 * SetMapChip read all of them. InitMapChip picks a random start cell and a first chip whose first
 * step stays on the grid. MapMakeStep then recursively follows each chip's exit into the next free
 * cell, mirroring the last chip once when it is blocked. The placed instances and their (in, out)
 * pairs are finally handed to the GameDirector.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace School
{
    public class MazeCreator : MonoBehaviour
    {
        /// <summary>
        /// Instances placed so far, in path order; this list and directions always have the same
        /// length, so every removal takes the last entry of both.
        /// </summary>
        readonly List<GameObject> mapChipList = new List<GameObject> ();
        /// <summary>
        /// Mirror pairs: entry i holds mapChips[i] and mapChips[i + 4] and is read as
        /// mapChipLRs[in][out] with out 0 or 1, so mapChips needs at least eight prefabs.
        /// </summary>
        readonly List<GameObject[]> mapChipLRs = new List<GameObject[]> ();
        /// <summary>
        /// Cell numbers grouped by row, row-major, so number = row * latticeSizes[0] + column.
        /// </summary>
        readonly List<List<int>> latticeNumbers = new List<List<int>> ();
        /// <summary>
        /// Inverse of latticeNumbers: cell number to {row, column}.
        /// </summary>
        readonly Dictionary<int, int[]> latticeIndexes = new Dictionary<int, int[]> ();
        /// <summary>
        /// World {x, z} of each cell centre, indexed by cell number.
        /// </summary>
        readonly List<float[]> latticeCoords = new List<float[]> ();
        /// <summary>
        /// Four lists of the cell numbers along the grid border, built in InitMapChip.
        /// </summary>
        readonly List<List<int>> outlineLatticeNumbers = new List<List<int>> ();
        /// <summary>
        /// One flag per cell number, true once a chip has been placed there.
        /// </summary>
        readonly List<bool> latticeFillings = new List<bool> ();
        /// <summary>
        /// The (in, out) pair of each entry in mapChipList, in the same order.
        /// </summary>
        readonly List<int[]> directions = new List<int[]> ();

        [SerializeField]
        GameDirector gameDirector;
        /// <summary>
        /// Distance between neighbouring cell centres in world units.
        /// </summary>
        [SerializeField]
        float mapChipSize;
        /// <summary>
        /// [0] is the column count and [1] the row count.
        /// </summary>
        [SerializeField]
        int[] latticeSizes;
        [SerializeField]
        GameObject[] mapChips;

        /// <summary>
        /// Cell that holds the most recently placed chip.
        /// </summary>
        int currentLatticeNumber;
        // (IN, OUT) (0: X+, 1: Z+, 2: X-, 3: Z-)
        int[] currentDirection;
        // 左右反転
        bool lrFliped;
        /// <summary>
        /// Cell where the path starts; MapMakeStep compares the final blocked target against it.
        /// </summary>
        int initPosIndex;
        /// <summary>
        /// Parent object for every instantiated chip.
        /// </summary>
        GameObject rocksContainer;

        void Start()
        {
            // Read as mapChipLRs[in][out] when MapMakeStep swaps a blocked chip for its mirror.
            mapChipLRs.Add(new GameObject[] { mapChips[0], mapChips[4] });
            mapChipLRs.Add(new GameObject[] { mapChips[1], mapChips[5] });
            mapChipLRs.Add(new GameObject[] { mapChips[2], mapChips[6] });
            mapChipLRs.Add(new GameObject[] { mapChips[3], mapChips[7] });

            // Reuses an existing object with this name if the scene has one, otherwise creates an
            // empty one.
            rocksContainer = GameObject.Find("WallsContainer");
            if (!rocksContainer)
            {
                rocksContainer = new GameObject("WallsContainer");
            }
            // Order matters: InitMapChip places the first chip through SetMapChip, which reads
            // latticeCoords and latticeFillings, and MapMakeStep needs the start cell and
            // currentDirection that InitMapChip sets.
            GetLatticeNumbers();
            GetLatticeIndexes();
            SetLatticeFellings();
            GetLatticeCoords();
            InitMapChip();
            MapMakeStep();
            // Runs only after the whole path exists, because MapMakeStep finishes its recursion
            // before returning.
            gameDirector.OnCreatedMaze(mapChipSize, mapChipList, directions);
        }

        /// <summary>
        /// Each successful step fills a free cell and resets lrFliped, and at most one mirror is
        /// tried between successes, so the recursion ends after at most about two calls per cell.
        /// </summary>
        void MapMakeStep()
        {
            // Maps the current chip's (in, out) pair to the direction its exit leads; for example
            // (0, 1) gives 2 and (3, 0) also gives 2. A pair outside this table leaves 0.
            int targetDirection = 0;

            if (currentDirection[0] == 0 && currentDirection[1] == 0)
            {
                targetDirection = 1;
            }
            if (currentDirection[0] == 0 && currentDirection[1] == 1)
            {
                targetDirection = 2;
            }

            if (currentDirection[0] == 1 && currentDirection[1] == 0)
            {
                targetDirection = 3;
            }
            if (currentDirection[0] == 1 && currentDirection[1] == 1)
            {
                targetDirection = 0;
            }

            if (currentDirection[0] == 2 && currentDirection[1] == 0)
            {
                targetDirection = 0;
            }
            if (currentDirection[0] == 2 && currentDirection[1] == 1)
            {
                targetDirection = 3;
            }

            if (currentDirection[0] == 3 && currentDirection[1] == 0)
            {
                targetDirection = 2;
            }
            if (currentDirection[0] == 3 && currentDirection[1] == 1)
            {
                targetDirection = 1;
            }

            Debug.Log("TargetDirection: " + targetDirection);

            int targetLattice = 0;
            // Row and column of the current cell, taken from latticeIndexes.
            int colPos = latticeIndexes[currentLatticeNumber][1];
            int rowPos = latticeIndexes[currentLatticeNumber][0];
            Debug.Log("Position WH => " + colPos + ": " + rowPos);

            // Direction 0 moves to the next row, 1 to the next column, 2 to the previous column
            // and 3 to the previous row, with -1 marking a neighbour outside the grid. In a 4 by 3
            // grid at cell 6 (row 1, column 2), direction 1 gives cell 7 and direction 0 gives
            // cell 10.
            switch (targetDirection)
            {
                // X -> Z
                case 0: // X+
                    if (rowPos + 1 < latticeSizes[1])
                    {
                        targetLattice = latticeNumbers[rowPos + 1][colPos];
                    }
                    else
                    {
                        targetLattice = -1;
                    }
                    break;
                case 1: // Z+
                    if (colPos + 1 < latticeSizes[0])
                    {
                        targetLattice = latticeNumbers[rowPos][colPos + 1];
                    }
                    else
                    {
                        targetLattice = -1;
                    }
                    break;
                case 2: // X-
                    if (colPos - 1 >= 0)
                    {
                        targetLattice = latticeNumbers[rowPos][colPos - 1];
                    }
                    else
                    {
                        targetLattice = -1;
                    }
                    break;
                case 3: // Z-
                    if (rowPos - 1 >= 0)
                    {
                        targetLattice = latticeNumbers[rowPos - 1][colPos];
                    }
                    else
                    {
                        targetLattice = -1;
                    }
                    break;
            }
            Debug.Log("TargetLattice: " + targetLattice);

            // Only a neighbour inside the grid that holds no chip yet can be entered.
            if (targetLattice != -1 && latticeFillings[targetLattice] == false)
            {
                currentLatticeNumber = targetLattice;

                GameObject pickObj;
                int pickedChipIn;
                int pickedChipOut;
                int targetPickedChipIn;

                // Redraws prefabs uniformly until one's inDirection matches the side the path
                // enters from, which works out to 3 - targetDirection; for example, leaving by
                // direction 1 requires an in value of 2.
                do
                {
                    pickObj = mapChips[Random.Range(0, mapChips.Length)];
                    MapChip objScript = pickObj.GetComponent<MapChip>();
                    pickedChipIn = objScript.inDirection;
                    pickedChipOut = objScript.outDirection;

                    targetPickedChipIn = 0;

                    if (targetDirection == 0)
                    {
                        targetPickedChipIn = 3;
                    }
                    if (targetDirection == 1)
                    {
                        targetPickedChipIn = 2;
                    }
                    if (targetDirection == 2)
                    {
                        targetPickedChipIn = 1;
                    }
                    if (targetDirection == 3)
                    {
                        targetPickedChipIn = 0;
                    }
                } while (pickedChipIn != targetPickedChipIn);

                // A new array, so the pair already stored in directions for the previous chip
                // stays as it was.
                currentDirection = new int[] {
                    pickedChipIn, pickedChipOut
                };
                // Clears the mirror flag so the new chip may be mirrored once if it is blocked.
                lrFliped = false;
                SetMapChip(targetLattice, pickObj);
                MapMakeStep();
            }
            else
            {
                // First block on this chip: toggle its out flag between 0 and 1, replace the chip
                // with the mirrored prefab in the same cell, then retry from there.
                if (!lrFliped)
                {
                    Debug.Log("Flip LR");
                    lrFliped = true;

                    // Changes the same array that SetMapChip stored in directions, which is why
                    // that entry is removed and added again below.
                    if (currentDirection[1] == 0)
                    {
                        currentDirection[1] = 1;
                    }
                    else if (currentDirection[1] == 1)
                    {
                        currentDirection[1] = 0;
                    }

                    // Removes the blocked chip; its cell keeps its fill flag and receives the
                    // mirrored chip straight away.
                    Destroy(mapChipList.Last());
                    mapChipList.RemoveAt(mapChipList.Count - 1);
                    directions.RemoveAt(directions.Count - 1);

                    SetMapChip(currentLatticeNumber, mapChipLRs[currentDirection[0]][currentDirection[1]]);
                    MapMakeStep();
                }
                else
                {
                    // Both orientations are blocked, so the walk ends. If the blocked target is
                    // the start cell, the last chip is removed as well.
                    if (targetLattice == initPosIndex)
                    {
                        Debug.Log(mapChipList.Count - 1);
                        Destroy(mapChipList.Last());
                        mapChipList.RemoveAt(mapChipList.Count - 1);
                        directions.RemoveAt(directions.Count - 1);
                    }

                    Debug.Log("迷路完成！");
                }
            }
        }

        /// <summary>
        /// マップチップの位置を決める
        /// </summary>
        void GetLatticeNumbers()
        {
            // Running cell number carried across all rows.
            var count = 0;

            // latticeNumbers => [Row[0123], Row[4567], Row[...]]
            for (int r = 0; r < latticeSizes[1]; r++)
            {
                List<int> tmpRow = new List<int>();
                for (int c = 0; c < latticeSizes[0]; c++)
                {
                    tmpRow.Add(count);
                    count++;
                }
                latticeNumbers.Add(tmpRow);
            }

            // Logs each row of numbers.
            foreach (var list in latticeNumbers)
            {
                Debug.Log(string.Join(",", list));
            }
        }

        /// <summary>
        /// Repeats the row-major count of GetLatticeNumbers, so cell n maps to {n /
        /// latticeSizes[0], n % latticeSizes[0]}; with 4 columns, cell 6 maps to {1, 2}.
        /// </summary>
        void GetLatticeIndexes()
        {
            var count = 0;

            for (int r = 0; r < latticeSizes[1]; r++)
            {
                for (int c = 0; c < latticeSizes[0]; c++)
                {
                    latticeIndexes[count] = new int[] { r, c };
                    count++;
                }
            }
        }

        /// <summary>
        /// Centres the grid on the world origin. With an odd count the middle cell sits at 0, so
        /// five columns of size s start at -2s. With an even count the origin falls between two
        /// cells, so four columns start at -1.5s, giving -1.5s, -0.5s, 0.5s and 1.5s.
        /// </summary>
        void GetLatticeCoords()
        {
            float startX = 0f;
            if (latticeSizes[0] % 2 == 1)
            {
                startX = -1 * (latticeSizes[0] / 2) * mapChipSize;
            }
            else
            {
                startX = (-1 * (latticeSizes[0] / 2) + 0.5f) * mapChipSize;
            }

            float startZ = 0f;
            if (latticeSizes[1] % 2 == 1)
            {
                startZ = -1 * (latticeSizes[1] / 2) * mapChipSize;
            }
            else
            {
                startZ = (-1 * (latticeSizes[1] / 2) + 0.5f) * mapChipSize;
            }

            // X grows with the column and Z with the row; coordinates are appended row-major, so
            // each one's index equals its cell number.
            var trueZ = startZ;

            for (int r = 0; r < latticeSizes[1]; r++)
            {
                var tmpX = startX;
                for (int c = 0; c < latticeSizes[0]; c++)
                {
                    latticeCoords.Add(new float[] { tmpX, trueZ });
                    tmpX += mapChipSize;
                }
                trueZ += mapChipSize;
            }
        }

        /// <summary>
        /// Builds the border lists, chooses a random start cell and a first chip whose first step
        /// stays on the grid, and places that chip.
        /// </summary>
        void InitMapChip()
        {
            // With 4 columns and 3 rows the lists come out as [0,1,2,3], [3,7,11], [11,10,9,8] and
            // [8,4,0], so each corner cell belongs to two lists.
            List<int> tmp = new List<int>();
            var count = 0;

            for (int i = 0; i < latticeSizes[0]; i++)
            {
                tmp.Add(count);
                count++;
            }
            outlineLatticeNumbers.Add(tmp);
            tmp = new List<int>();

            // Each count adjustment steps back to the last cell of the previous list, so
            // consecutive lists share a corner.
            count--;
            for (int i = 0; i < latticeSizes[1]; i++)
            {
                tmp.Add(count);
                count += latticeSizes[0];
            }
            outlineLatticeNumbers.Add(tmp);
            tmp = new List<int>();

            count -= latticeSizes[0];
            for (int i = 0; i < latticeSizes[0]; i++)
            {
                tmp.Add(count);
                count--;
            }
            outlineLatticeNumbers.Add(tmp);
            tmp = new List<int>();

            count++;
            for (int i = 0; i < latticeSizes[1]; i++)
            {
                tmp.Add(count);
                count -= latticeSizes[0];
            }
            outlineLatticeNumbers.Add(tmp);

            // Integer Random.Range excludes the upper bound, so any of the width × height cells
            // can be the start.
            initPosIndex = Random.Range(0, latticeSizes[0] * latticeSizes[1]);
            currentLatticeNumber = initPosIndex;

            // Indexes of the border lists that contain the start cell: none for an inner cell, one
            // for a side cell, two for a corner.
            var confrictOutlines = new List<int>();
            foreach (var (lattice, index) in outlineLatticeNumbers.Indexed())
            {
                if (lattice.Contains(initPosIndex))
                {
                    confrictOutlines.Add(index);
                }
            }

            GameObject pickObj;
            if (confrictOutlines.Count != 0)
            {
                Debug.Log("ループ突入！");
                var loopCount = 0;
                bool breakLoop;
                // breakLoop true rejects the drawn chip and draws again. The rejected pairs are
                // those whose first step, by the MapMakeStep table, crosses the touched border:
                // list 0 rejects pairs leading to direction 3, list 1 to 1, list 2 to 0 and list 3
                // to 2. A corner rejects the union of its two lists.
                do
                {
                    Debug.Log("LoopCount " + loopCount);
                    breakLoop = false;
                    pickObj = mapChips[Random.Range(0, mapChips.Length)];
                    MapChip objScript = pickObj.GetComponent<MapChip>();
                    var pickIn = objScript.inDirection;
                    var pickOut = objScript.outDirection;
                    currentDirection = new int[] {
                        pickIn, pickOut
                    };

                    Debug.Log("ConfrictOutlines " + string.Join(",", confrictOutlines));
                    Debug.Log("Direction => " + pickIn + ": " + pickOut);

                    // Combinations not handled here, which occur only on grids one cell wide or
                    // high, match no rule and keep the first draw.
                    if (confrictOutlines.Count == 1)
                    {
                        // 接触している外側のチップ配列番号によって何が通っているのか記入
                        switch (confrictOutlines[0])
                        {
                            // 上側の外側チップに接触
                            case 0:
                                if (pickIn == 1 && pickOut == 0)
                                {
                                    //上向
                                    breakLoop = true;
                                }
                                if (pickIn == 2 && pickOut == 1)
                                {
                                    // 逆予防線
                                    breakLoop = true;
                                }
                                break;
                            // 右側の外側チップに接触
                            case 1:
                                if (pickIn == 0 && pickOut == 0)
                                {
                                    // 右向
                                    breakLoop = true;
                                }
                                if (pickIn == 3 && pickOut == 1)
                                {
                                    // 逆予防線
                                    breakLoop = true;
                                }
                                break;
                            // 下側の外側チップに接触
                            case 2:
                                if (pickIn == 2 && pickOut == 0)
                                {
                                    // 下向
                                    breakLoop = true;
                                }
                                if (pickIn == 1 && pickOut == 1)
                                {
                                    // 逆予防線
                                    breakLoop = true;
                                }
                                break;
                            // 左側の外側チップに接触
                            case 3:
                                if (pickIn == 3 && pickOut == 0)
                                {
                                    // 左向
                                    breakLoop = true;
                                }
                                if (pickIn == 0 && pickOut == 1)
                                {
                                    // 逆予防線
                                    breakLoop = true;
                                }
                                break;
                        }
                    }
                    if (confrictOutlines.Count == 2)
                    {
                        // 接触している外側のチップ配列番号によって何が通っているのか記入
                        if (confrictOutlines[0] == 0 && confrictOutlines[1] == 3 || confrictOutlines[1] == 0 && confrictOutlines[0] == 3)
                        {
                            if (pickIn == 0 && pickOut == 1)
                            {
                                // 逆予防線
                                breakLoop = true;
                            }
                            if (pickIn == 1 && pickOut == 0)
                            {
                                // 上向
                                breakLoop = true;
                            }
                            if (pickIn == 3 && pickOut == 0)
                            {
                                // 左向
                                breakLoop = true;
                            }
                            if (pickIn == 2 && pickOut == 1)
                            {
                                // 逆予防線
                                breakLoop = true;
                            }
                        }
                        if (confrictOutlines[0] == 0 && confrictOutlines[1] == 1 || confrictOutlines[1] == 0 && confrictOutlines[0] == 1)
                        {
                            if (pickIn == 0 && pickOut == 0)
                            {
                                // 右向
                                breakLoop = true;
                            }
                            if (pickIn == 2 && pickOut == 1)
                            {
                                // 逆予防線
                                breakLoop = true;
                            }
                            if (pickIn == 3 && pickOut == 1)
                            {
                                // 逆予防線
                                breakLoop = true;
                            }
                            if (pickIn == 1 && pickOut == 0)
                            {
                                // 上向
                                breakLoop = true;
                            }
                        }
                        if (confrictOutlines[0] == 2 && confrictOutlines[1] == 1 || confrictOutlines[1] == 2 && confrictOutlines[0] == 1)
                        {
                            if (pickIn == 3 && pickOut == 1)
                            {
                                // 逆予防線
                                breakLoop = true;
                            }
                            if (pickIn == 2 && pickOut == 0)
                            {
                                // 下向
                                breakLoop = true;
                            }
                            if (pickIn == 1 && pickOut == 1)
                            {
                                // 逆予防線
                                breakLoop = true;
                            }
                            if (pickIn == 0 && pickOut == 0)
                            {
                                // 右向
                                breakLoop = true;
                            }
                        }
                        if (confrictOutlines[0] == 2 && confrictOutlines[1] == 3 || confrictOutlines[1] == 2 && confrictOutlines[0] == 3)
                        {
                            if (pickIn == 3 && pickOut == 0)
                            {
                                // 左向
                                breakLoop = true;
                            }
                            if (pickIn == 1 && pickOut == 1)
                            {
                                // 逆予防線
                                breakLoop = true;
                            }
                            if (pickIn == 2 && pickOut == 0)
                            {
                                // 下向
                                breakLoop = true;
                            }
                            if (pickIn == 0 && pickOut == 1)
                            {
                                // 逆予防線
                                breakLoop = true;
                            }
                        }
                    }

                    loopCount++;
                } while (breakLoop);

                Debug.Log("Break");
            }
            else
            {
                // Every neighbour of an inner cell is on the grid and still empty, so any chip is
                // accepted.
                pickObj = mapChips[Random.Range(0, mapChips.Length)];
                MapChip objScript = pickObj.GetComponent<MapChip>();
                var pickIn = objScript.inDirection;
                var pickOut = objScript.outDirection;
                currentDirection = new int[] {
                    pickIn, pickOut
                };
            }
            // currentDirection has just been set, so SetMapChip records the start chip's pair.
            SetMapChip(initPosIndex, pickObj);
        }

        /// <summary>
        /// One false flag per cell, in the same row-major order as the numbering.
        /// </summary>
        void SetLatticeFellings()
        {
            for (int r = 0; r < latticeSizes[1]; r++)
            {
                for (int c = 0; c < latticeSizes[0]; c++)
                {
                    latticeFillings.Add(false);
                }
            }
        }

        /// <summary>
        /// Places the prefab at the cell centre with y 0 and the prefab's own rotation, then
        /// records it with currentDirection, which must already describe this chip.
        /// </summary>
        void SetMapChip(int index, GameObject mapChip)
        {
            Debug.Log("Coords => " + string.Join(",", latticeCoords[index]));

            GameObject obj = Instantiate(mapChip, new Vector3(latticeCoords[index][0], 0f, latticeCoords[index][1]), mapChip.transform.rotation, rocksContainer.transform);
            latticeFillings[index] = true;
            mapChipList.Add(obj);
            directions.Add(currentDirection);
        }
    }
    public static class TupleEnumerable
    {
        /// <summary>
        /// Pairs each element with its zero-based position. The null check sits outside the local
        /// iterator, so a null source throws on the call instead of on first enumeration, and the
        /// checked increment throws OverflowException instead of wrapping past int.MaxValue.
        /// </summary>
        public static IEnumerable<(T Item, int Index)> Indexed<T>(this IEnumerable<T> source)
        {
            if (source is null) { throw new System.ArgumentNullException(nameof(source)); }
            return IterateIndexed();

            IEnumerable<(T Item, int Index)> IterateIndexed()
            {
                var i = 0;
                foreach (var item in source)
                {
                    yield return (item, i);
                    checked { i++; }
                }
            }
        }
    }

}
