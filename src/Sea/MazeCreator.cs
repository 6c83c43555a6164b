/*
 * Generates a random path of map-chip prefabs on a grid of latticeSizes[0] columns by
 * latticeSizes[1] rows, then hands the placed instances and their {in, out} direction pairs to
 * GameDirector. Start first fills lookup tables that later steps index by cell number: the number
 * grid, number to {row, column}, fill flags and world coordinates. InitMapChip places a random
 * first chip in a random cell. MapMakeStep then calls itself to follow each chip's exit into the
 * neighbouring cell, where a chip is accepted only if its inDirection faces back. A blocked exit
 * is retried once with the mirrored chip, and after that generation stops.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Sea
{
    /// <summary>
    /// Extension that yields each element together with its zero-based position; here it finds
    /// which edge lists contain the start cell.
    /// </summary>
    public static class TupleEnumerable
    {
        // Indexed に対応する拡張メソッドを実装する
        public static IEnumerable<(T Value, int Index)> Indexed<T>(this IEnumerable<T> source)
        {
            // The null check sits outside the iterator because iterator bodies run lazily; this
            // way the exception is thrown at the call and not at the first MoveNext.
            if (source == null)
            {
                throw new System.ArgumentNullException(nameof(source));
            }

            return IndexedIterator(source);
        }

        private static IEnumerable<(T Value, int Index)> IndexedIterator<T>(IEnumerable<T> source)
        {
            int i = 0;
            foreach (var item in source)
            {
                yield return (item, i);  // 値 (Value) と添え字 (Index) を返す
                i++;  // 添え字を次の要素に送る
            }
        }
    }

    public class MazeCreator : MonoBehaviour
    {
        /// <summary>マップタイルリスト</summary>
        readonly List<GameObject> mapChipList = new();
        /// <summary>
        /// Mirror lookup indexed [inDirection][outDirection], filled in Start from mapChips[i] and
        /// mapChips[i + 4]; the flip step relies on the chip at [in][out] having exactly that pair.
        /// </summary>
        readonly List<GameObject[]> mapChipLRs = new();
        /// <summary>格子の番号</summary>
        readonly List<List<int>> latticeNumbers = new();
        /// <summary>格子のインデックス</summary>
        readonly Dictionary<int, int[]> latticeIndexes = new();
        /// <summary>格子の座標</summary>
        readonly List<float[]> latticeCoords = new();
        /// <summary>格子の周回の座標</summary>
        readonly List<List<int>> outlineLatticeNumbers = new();
        /// <summary>格子の埋まり具合</summary>
        readonly List<bool> latticeFillings = new();
        /// <summary>マップタイルの方向</summary>
        readonly List<int[]> directions = new();

        [SerializeField] private GameDirector gameDirector;
        /// <summary>マップタイルのサイズ</summary>
        [SerializeField] private float mapChipSize;
        /// <summary>格子のサイズ</summary>
        [SerializeField] private int[] latticeSizes;
        /// <summary>格子一覧</summary>
        [SerializeField] private GameObject[] mapChips;

        /// <summary>現在の格子番号</summary>
        int currentLatticeNumber;
        /// <summary>現在のマップチップの方向</summary>
        int[] currentDirection;

        /// <summary>
        /// True once the last chip has been swapped for its mirror; it is reset whenever a step
        /// succeeds, so each cell is flipped at most once.
        /// </summary>
        bool lrFliped;

        /// <summary>
        /// Start cell number; if the path runs back into it, the last chip is removed.
        /// </summary>
        int initPosIndex;

        /// <summary>
        /// Parent of every placed instance; an existing scene object of that name is reused.
        /// </summary>
        GameObject rocksContainer;

        void Start()
        {
            // 迷路岩のLR水増しリスト
            mapChipLRs.Add(new GameObject[] { mapChips[0], mapChips[4] });
            // These four lines need mapChips to have at least eight entries.
            mapChipLRs.Add(new GameObject[] { mapChips[1], mapChips[5] });
            mapChipLRs.Add(new GameObject[] { mapChips[2], mapChips[6] });
            mapChipLRs.Add(new GameObject[] { mapChips[3], mapChips[7] });

            rocksContainer = GameObject.Find("RocksContainer");
            if (!rocksContainer)
            {
                rocksContainer = new GameObject("RocksContainer");
            }

            /***** 格子の情報を取得 *****/
            /// <summary>格子の番号を設定（左上から右下へ番号を設定）</summary>
            GetLatticeNumbers();
            /// <summary>格子の番号ごとにインデックスを設定（左上から右下へ番号を設定）</summary>
            GetLatticeIndexes();
            /// <summary>格子の埋まり具合を管理</summary>
            SetLatticeFellings();
            /// <summary>格子の座標を取得（左上から右下へ番号を設定）</summary>
            GetLatticeCoords();

            // The tables must exist before InitMapChip, since SetMapChip reads latticeCoords and
            // sets latticeFillings.
            InitMapChip();

            // MapMakeStep needs currentDirection and currentLatticeNumber from InitMapChip; its
            // recursion runs to the end before GameDirector receives the finished lists.
            MapMakeStep();

            gameDirector.OnCreatedMaze(mapChipSize, mapChipList, directions);
        }

        /// <summary>格子の番号を設定（左上から右下へ番号を設定）</summary>
        private void GetLatticeNumbers()
        {
            // Cells are numbered row by row, so number = row * columns + column; with 3 columns,
            // row 1 column 2 is 5.
            int latticeNumber = 0;
            for (int latticeRow = 0; latticeRow < latticeSizes[1]; latticeRow++)
            {
                List<int> latticeLine = new();
                for (int latticeCol = 0; latticeCol < latticeSizes[0]; latticeCol++)
                {
                    latticeLine.Add(latticeNumber);
                    latticeNumber++;
                }
                latticeNumbers.Add(latticeLine);
            }

            foreach (List<int> latticeLine in latticeNumbers)
            {
                Debug.Log(string.Join(",", latticeLine));
            }
        }

        /// <summary>格子の番号ごとにインデックスを設定（左上から右下へ番号を設定）</summary>
        private void GetLatticeIndexes()
        {
            int latticeNumber = 0;
            for (int latticeRow = 0; latticeRow < latticeSizes[1]; latticeRow++)
            {
                for (int latticeCol = 0; latticeCol < latticeSizes[0]; latticeCol++)
                {
                    // Inverse of latticeNumbers: with 3 columns, number 5 maps to {1, 2}.
                    latticeIndexes[latticeNumber] = new int[] { latticeRow, latticeCol };
                    latticeNumber++;
                }
            }
        }

        /// <summary>格子の埋まり具合を管理</summary>
        private void SetLatticeFellings()
        {
            for (int latticeRow = 0; latticeRow < latticeSizes[1]; latticeRow++)
            {
                for (int latticeCol = 0; latticeCol < latticeSizes[0]; latticeCol++)
                {
                    // One flag per cell number, all false until SetMapChip places a chip there.
                    latticeFillings.Add(false);
                }
            }
        }

        /// <summary>格子の座標を取得</summary>
        private void GetLatticeCoords()
        {
            float startX;
            // The grid is centred on the origin. Odd count, 3 columns of size 10: startX = -1 * 1
            // * 10 = -10, giving -10, 0, 10. Even count, 4 columns: (-2 + 0.5) * 10 = -15, giving
            // -15, -5, 5, 15.
            if (latticeSizes[0] % 2 == 1)
            {
                startX = -1f * (latticeSizes[0] / 2) * mapChipSize;
            }
            else
            {
                startX = (-1f * (latticeSizes[0] / 2) + 0.5f) * mapChipSize;
            }

            float startZ;
            if (latticeSizes[1] % 2 == 1)
            {
                startZ = -1f * (latticeSizes[1] / 2) * mapChipSize;
            }
            else
            {
                startZ = (-1f * (latticeSizes[1] / 2) + 0.5f) * mapChipSize;
            }

            float tmpZ = startZ;

            for (int latticeRow = 0; latticeRow < latticeSizes[1]; latticeRow++)
            {
                float tmpX = startX;
                for (int latticeCol = 0; latticeCol < latticeSizes[0]; latticeCol++)
                {
                    // Coordinates are stored as {x, z} in cell-number order, so row 0 has the
                    // smallest z.
                    latticeCoords.Add(new float[] { tmpX, tmpZ });

                    tmpX += mapChipSize;
                }
                tmpZ += mapChipSize;
            }
        }

        private void InitMapChip()
        {
            // Builds four edge lists by walking the border: 0 is the first row left to right, 1
            // the last column, 2 the last row right to left, 3 the first column from the last row
            // back to the first. For a 3 by 3 grid: [0,1,2], [2,5,8], [8,7,6], [6,3,0], so each
            // corner sits in two lists.
            List<int> outlineLatticeLine = new();

            int tmpOutlineLatticeNumber = 0;
            // 外周の格子の座標
            for (int outlineLatticeCol = 0; outlineLatticeCol < latticeSizes[0]; outlineLatticeCol++)
            {
                outlineLatticeLine.Add(tmpOutlineLatticeNumber);
                tmpOutlineLatticeNumber++;
            }
            outlineLatticeNumbers.Add(outlineLatticeLine);

            outlineLatticeLine = new();
            // The counter has overshot by one; stepping back puts it on the last cell of the first
            // row, where the next list starts.
            tmpOutlineLatticeNumber--;
            for (int outlineLatticeRow = 0; outlineLatticeRow < latticeSizes[1]; outlineLatticeRow++)
            {
                outlineLatticeLine.Add(tmpOutlineLatticeNumber);
                tmpOutlineLatticeNumber += latticeSizes[0];
            }
            outlineLatticeNumbers.Add(outlineLatticeLine);

            outlineLatticeLine = new();
            tmpOutlineLatticeNumber -= latticeSizes[0];
            for (int outlineLatticeCol = 0; outlineLatticeCol < latticeSizes[0]; outlineLatticeCol++)
            {
                outlineLatticeLine.Add(tmpOutlineLatticeNumber);
                tmpOutlineLatticeNumber--;
            }
            outlineLatticeNumbers.Add(outlineLatticeLine);

            outlineLatticeLine = new();
            tmpOutlineLatticeNumber++;
            for (int outlineLatticeRow = 0; outlineLatticeRow < latticeSizes[1]; outlineLatticeRow++)
            {
                outlineLatticeLine.Add(tmpOutlineLatticeNumber);
                tmpOutlineLatticeNumber -= latticeSizes[0];
            }
            outlineLatticeNumbers.Add(outlineLatticeLine);

            // 初期座標
            initPosIndex = Random.Range(0, latticeSizes[0] * latticeSizes[1]);
            // The start cell is drawn from all cells, since integer Random.Range excludes its
            // upper bound, and MapMakeStep also walks on from this cell.
            currentLatticeNumber = initPosIndex;

            Debug.Log($"InitPosIndex => {initPosIndex}");

            List<int> confrictOutlineIndexes = new();

            // Records which edge lists contain the start cell: none for an inner cell, one for an
            // edge cell, two for a corner.
            foreach (var (val, idx) in outlineLatticeNumbers.Indexed<List<int>>())
            {
                if (val.Contains(initPosIndex))
                {
                    confrictOutlineIndexes.Add(idx);
                }
            }

            GameObject mapChip;

            // 入口出口が同じ場所にある場合
            if (confrictOutlineIndexes.Count != 0)
            {
                Debug.Log("ループ突入！");
                int loopCount = 0;
                bool loopFlag;
                // Redraws random chips until none of the listed pairs match. Each listed pair is
                // one whose exit direction, as MapMakeStep computes it, leaves the grid across
                // that edge. Example, edge 0 (first row): (1,0) and (2,1) give direction 3, which
                // is row - 1 and off the grid.
                do
                {
                    Debug.Log("LoopCount " + loopCount);
                    loopFlag = false;
                    mapChip = mapChips[Random.Range(0, mapChips.Length)];
                    MapChip mc = mapChip.GetComponent<MapChip>();
                    int inDirection = mc.inDirection;
                    int outDirection = mc.outDirection;
                    currentDirection = new int[] { inDirection, outDirection };
                    Debug.Log("ConfrictOutlines " + string.Join(",", confrictOutlineIndexes));
                    Debug.Log($"Direction => {inDirection}: {outDirection}");
                    if (confrictOutlineIndexes.Count == 1)
                    {
                        switch (confrictOutlineIndexes[0])
                        {
                            case 0:
                                if (inDirection == 1 && outDirection == 0) loopFlag = true;
                                if (inDirection == 2 && outDirection == 1) loopFlag = true;
                                break;
                            case 1:
                                if (inDirection == 0 && outDirection == 0) loopFlag = true;
                                if (inDirection == 3 && outDirection == 1) loopFlag = true;
                                break;
                            case 2:
                                if (inDirection == 2 && outDirection == 0) loopFlag = true;
                                if (inDirection == 1 && outDirection == 1) loopFlag = true;
                                break;
                            case 3:
                                if (inDirection == 3 && outDirection == 0) loopFlag = true;
                                if (inDirection == 0 && outDirection == 1) loopFlag = true;
                                break;
                            default: break;
                        }
                    }
                    // 特定の頂点から、スタートする場合
                    if (confrictOutlineIndexes.Count == 2)
                    {
                        // At a corner both adjoining edges are checked, so four pairs are refused;
                        // for corner 0 with 3 (cell 0) these are the pairs giving direction 2 or
                        // 3.
                        if (confrictOutlineIndexes[0] == 0 && confrictOutlineIndexes[1] == 3
                            || confrictOutlineIndexes[1] == 0 && confrictOutlineIndexes[0] == 3)
                        {
                            if (inDirection == 0 && outDirection == 1) loopFlag = true;
                            if (inDirection == 1 && outDirection == 0) loopFlag = true;
                            if (inDirection == 3 && outDirection == 0) loopFlag = true;
                            if (inDirection == 2 && outDirection == 1) loopFlag = true;
                        }
                        if (confrictOutlineIndexes[0] == 0 && confrictOutlineIndexes[1] == 1
                            || confrictOutlineIndexes[1] == 0 && confrictOutlineIndexes[0] == 1)
                        {
                            if (inDirection == 0 && outDirection == 0) loopFlag = true;
                            if (inDirection == 2 && outDirection == 1) loopFlag = true;
                            if (inDirection == 3 && outDirection == 1) loopFlag = true;
                            if (inDirection == 1 && outDirection == 0) loopFlag = true;
                        }
                        if (confrictOutlineIndexes[0] == 2 && confrictOutlineIndexes[1] == 1
                            || confrictOutlineIndexes[1] == 2 && confrictOutlineIndexes[0] == 1)
                        {
                            if (inDirection == 3 && outDirection == 1) loopFlag = true;
                            if (inDirection == 2 && outDirection == 0) loopFlag = true;
                            if (inDirection == 1 && outDirection == 1) loopFlag = true;
                            if (inDirection == 0 && outDirection == 0) loopFlag = true;
                        }
                        if (confrictOutlineIndexes[0] == 2 && confrictOutlineIndexes[1] == 3
                            || confrictOutlineIndexes[1] == 2 && confrictOutlineIndexes[0] == 3)
                        {
                            if (inDirection == 3 && outDirection == 0) loopFlag = true;
                            if (inDirection == 1 && outDirection == 1) loopFlag = true;
                            if (inDirection == 2 && outDirection == 0) loopFlag = true;
                            if (inDirection == 0 && outDirection == 1) loopFlag = true;
                        }
                    }
                    loopCount++;
                }
                while (loopFlag);
                Debug.Log("Break");
            }
            else
            {
                // An inner cell has all four neighbours, so any chip is accepted without checks.
                mapChip = mapChips[Random.Range(0, mapChips.Length)];
                MapChip mc = mapChip.GetComponent<MapChip>();
                int inDirection = mc.inDirection;
                int outDirection = mc.outDirection;
                currentDirection = new int[] { inDirection, outDirection };
            }
            SetMapChip(initPosIndex, mapChip);
        }

        private void MapMakeStep()
        {
            // The current chip's {in, out} pair fixes which neighbour comes next: direction 0 is
            // row + 1, 1 is column + 1, 2 is column - 1 and 3 is row - 1, as the switch below
            // applies. Example: (0, 0) gives 1, the next column.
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

            int targetLatticeNumber = 0;

            // latticeIndexes holds {row, column}.
            int currentLatticeCol = latticeIndexes[currentLatticeNumber][1];
            int currentLatticeRow = latticeIndexes[currentLatticeNumber][0];

            Debug.Log("Position WH => " + currentLatticeCol + ": " + currentLatticeRow);

            // A neighbour outside the grid is reported as -1, for example direction 1 from the
            // last column.
            switch (targetDirection)
            {
                case 0:
                    if (currentLatticeRow + 1 < latticeSizes[1])
                    {
                        targetLatticeNumber = latticeNumbers[currentLatticeRow + 1][currentLatticeCol];
                    }
                    else
                    {
                        targetLatticeNumber = -1;
                    }
                    break;
                case 1:
                    if (currentLatticeCol + 1 < latticeSizes[0])
                    {
                        targetLatticeNumber = latticeNumbers[currentLatticeRow][currentLatticeCol + 1];
                    }
                    else
                    {
                        targetLatticeNumber = -1;
                    }
                    break;
                case 2:
                    if (currentLatticeCol - 1 >= 0)
                    {
                        targetLatticeNumber = latticeNumbers[currentLatticeRow][currentLatticeCol - 1];
                    }
                    else
                    {
                        targetLatticeNumber = -1;
                    }
                    break;
                case 3:
                    if (currentLatticeRow - 1 >= 0)
                    {
                        targetLatticeNumber = latticeNumbers[currentLatticeRow - 1][currentLatticeCol];
                    }
                    else
                    {
                        targetLatticeNumber = -1;
                    }
                    break;
                default: break;
            }

            Debug.Log("TargetLatticeNumber: " + targetLatticeNumber);

            // The path continues only into an existing cell that is still empty; a filled cell,
            // the start cell included, counts as blocked just like the edge.
            if (targetLatticeNumber != -1 && !latticeFillings[targetLatticeNumber])
            {
                currentLatticeNumber = targetLatticeNumber;
                GameObject mapChip;
                int inDirection;
                int outDirection;
                int counterDirection;
                // Draws random chips until one has an inDirection opposite to the travel direction
                // (0 pairs with 3, 1 with 2), so the new chip's entrance faces the cell just left.
                do
                {
                    mapChip = mapChips[Random.Range(0, mapChips.Length)];
                    MapChip mc = mapChip.GetComponent<MapChip>();
                    inDirection = mc.inDirection;
                    outDirection = mc.outDirection;

                    counterDirection = 0;
                    if (targetDirection == 0) counterDirection = 3;
                    if (targetDirection == 1) counterDirection = 2;
                    if (targetDirection == 2) counterDirection = 1;
                    if (targetDirection == 3) counterDirection = 0;
                }
                while (inDirection != counterDirection);
                // A fresh array each step keeps earlier entries in directions unchanged.
                currentDirection = new int[] { inDirection, outDirection };
                lrFliped = false;

                SetMapChip(targetLatticeNumber, mapChip);
                // Recursion depth grows by one for each chip placed.
                MapMakeStep();
            }
            else
            {
                // First block at this cell: the out value is toggled between 0 and 1, the last
                // chip and its direction entry are removed, and the mirrored chip is placed in the
                // same cell before trying again.
                if (!lrFliped)
                {
                    Debug.Log("Flip LR");
                    lrFliped = true;
                    // currentDirection is the same array that directions holds for the last chip;
                    // editing it in place works here only because that entry is removed and then
                    // added again by SetMapChip.
                    if (currentDirection[1] == 0) currentDirection[1] = 1;
                    else if (currentDirection[1] == 1) currentDirection[1] = 0;
                    Destroy(mapChipList.Last());
                    mapChipList.RemoveAt(mapChipList.Count - 1);
                    directions.RemoveAt(directions.Count - 1);
                    SetMapChip(currentLatticeNumber, mapChipLRs[currentDirection[0]][currentDirection[1]]);
                    MapMakeStep();
                }
                else
                {
                    // 入口の上に来たら終了
                    if (targetLatticeNumber == initPosIndex)
                    {
                        // The path has looped back to its start cell, so the last placed chip is
                        // removed from the scene and from both lists; a path blocked anywhere else
                        // keeps all its chips.
                        Debug.Log(mapChipList.Count - 1);
                        Destroy(mapChipList.Last());
                        mapChipList.RemoveAt(mapChipList.Count - 1);
                        directions.RemoveAt(directions.Count - 1);
                    }
                    Debug.Log("迷路完成！");
                }
            }
        }

        /// <summary>指定した格子にマップ配置</summary>
        private void SetMapChip(int index, GameObject mapChip)
        {
            Debug.Log("Coords => " + string.Join(",", latticeCoords[index]));
            // Each instance keeps the prefab's own rotation and sits at y = 0 under
            // rocksContainer; the cell is then marked filled, and the current pair is recorded at
            // the same index as the instance.
            GameObject obj = Instantiate
            (
                mapChip,
                new Vector3
                (
                    latticeCoords[index][0],
                    0,
                    latticeCoords[index][1]
                ),
                mapChip.transform.rotation,
                rocksContainer.transform
            );
            latticeFillings[index] = true;
            mapChipList.Add(obj);
            directions.Add(currentDirection);
        }
    }
}
