/*
 * Holds the map as a row-major CompactTile array (index = y * width + x) and answers grid queries
 * on it: tile lookup and world conversion, two line-of-sight tests, a breadth-first search for a
 * free tile, and A* pathfinding. Init must run before pathfinding, because FindShortestPath relies
 * on the usedTiles list and the per-tile neighbour arrays that InitNearTiles builds. Searches keep
 * their progress in shared fields (openSet, target, avoidCreeps) and on the tiles themselves
 * (whichList, parent, scores). Only one search may run at a time, and each one overwrites that
 * state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
[ExecuteInEditMode]
public class TileMap : MonoBehaviour
{
    public const float tileWidth = 1f;

    const float moveAroundCreepPathCost = 3f;

    public int width = 12;
    public int height = 9;

    public TileMapData data;

    public CompactTile[] tiles;

    MeshFilter meshFilter;
    MeshRenderer meshRenderer;

    public static TileMap instance = null;
    void Awake()
    {
        instance = this;
    }
    public void Init()
    {
        // Placing the map at the origin makes world x and z equal tile coordinates. LOS(Vector3,
        // ...) and ClampToMap depend on this because they ignore the transform.
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;


        Validate();
        InitNearTiles();
    }

    /// <summary>
    /// Scratch buffers with room for 50 × 50 = 2500 tiles. usedTiles lists the navigable tiles
    /// found by InitNearTiles, and openSet is the A* frontier, with openSetCount live entries.
    /// </summary>
    CompactTile[] openSet = new CompactTile[50 * 50];
    CompactTile[] usedTiles = new CompactTile[50 * 50];
    int openSetCount;
    int usedTileCount;
    CompactTile target;
    bool avoidCreeps;

    /// <summary>
    /// Precomputes each navigable tile's neighbours and step costs: 1 for the four orthogonal tiles
    /// and 1.4 (about √2) for a diagonal. Non-navigable tiles get empty arrays and are left out of
    /// usedTiles.
    /// </summary>
    void InitNearTiles()
    {
        usedTileCount = 0;
        for (int i = 0; i < tiles.Length; i++)
        {
            CompactTile tile = tiles[i];

            if (!tile.IsNavigatable())
            {
                tile.nearTiles = new CompactTile[0];
                tile.nearDists = new float[0];
                continue;
            }
            usedTiles[usedTileCount++] = tile;

            int x = tile.x;
            int y = tile.y;
            List<CompactTile> nearTiles = new List<CompactTile>();
            List<float> nearDists = new List<float>();
            bool left = AddNearCandidate(x - 1, y, ref nearTiles, ref nearDists, 1);
            bool right = AddNearCandidate(x + 1, y, ref nearTiles, ref nearDists, 1);
            bool up = AddNearCandidate(x, y + 1, ref nearTiles, ref nearDists, 1);
            bool down = AddNearCandidate(x, y - 1, ref nearTiles, ref nearDists, 1);
            // A diagonal is added only when both orthogonal tiles beside it are navigable, so
            // paths never squeeze past a wall corner. For example, a blocked left tile removes
            // both left diagonals.
            if (left && up)
            {
                AddNearCandidate(x - 1, y + 1, ref nearTiles, ref nearDists, 1.4f);
            }
            if (right && up)
            {
                AddNearCandidate(x + 1, y + 1, ref nearTiles, ref nearDists, 1.4f);
            }
            if (left && down)
            {
                AddNearCandidate(x - 1, y - 1, ref nearTiles, ref nearDists, 1.4f);
            }
            if (right && down)
            {
                AddNearCandidate(x + 1, y - 1, ref nearTiles, ref nearDists, 1.4f);
            }
            tile.nearTiles = nearTiles.ToArray();
            tile.nearDists = nearDists.ToArray();
        }
    }

    bool AddNearCandidate(int x, int y, ref List<CompactTile> nearTiles, ref List<float> nearDists, float dist)
    {
        CompactTile tile = GetTile(x, y);
        if (tile == null)
        {
            return false;
        }
        if (!tile.IsNavigatable())
        {
            return false;
        }
        nearTiles.Add(tile);
        nearDists.Add(dist);
        return true;
    }

    /// <summary>
    /// Does nothing without data. Otherwise it finds or adds the mesh components, then shows
    /// data.mesh with the material slots filled in floor, wall, edge order.
    /// </summary>
    public void Validate()
    {
        if (data == null)
        {
            return;
        }

        if (meshFilter == null)
        {
            meshFilter = GetComponent<MeshFilter>();
        }
        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        if (meshRenderer == null)
        {
            meshRenderer = GetComponent<MeshRenderer>();
        }
        if (meshRenderer == null)
        {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        meshFilter.sharedMesh = data.mesh;

        meshRenderer.materials = new Material[] { data.floorMaterial, data.wallMaterial, data.edgeMaterial };
    }

    /// <summary>
    /// Inverse of the row-major index: with width 12, index 30 gives y = 2 and x = 6.
    /// </summary>
    public void IndexToPos(int index, out int x, out int y)
    {
        y = index / width;
        x = index - y * width;
    }

    /// <summary>
    /// Integer grid walk that moves along one axis per step, so the visited cells form a
    /// 4-connected line. Every cell, both ends included, must be Floor, and null input gives false.
    /// </summary>
    public bool LOS(CompactTile from, CompactTile to)
    {
        if (from == null || to == null)
        {
            return false;
        }
        int x0 = from.x;
        int y0 = from.y;

        int x1 = to.x;
        int y1 = to.y;


        int dx = x1 - x0;
        int dy = y1 - y0;

        int sx = dx < 0 ? -1 : 1;
        int sy = dy < 0 ? -1 : 1;

        dx = dx < 0 ? -dx : dx;
        dy = dy < 0 ? -dy : dy;

        // err weighs progress along x against y. For (0,0) to (2,1) it starts at 1, and the walk
        // visits (0,0), (1,0), (1,1), (2,1).
        int err = dx - dy;

        if (!IsClear(x0, y0))
        {
            return false;
        }

        while (x0 != x1 || y0 != y1)
        {
            if (err > 0)
            {
                err -= 2 * dy;
                x0 += sx;
            }
            else if (err < 0)
            {
                err += 2 * dx;
                y0 += sy;
            }
            else
            {
                // A tie means the line runs through a cell corner. Stepping along x when that cell
                // is clear, and along y otherwise, lets the line pass a corner as long as one side
                // of it is open.
                if (IsClear(x0 + sx, y0))
                {
                    err -= 2 * dy;
                    x0 += sx;
                }
                else
                {
                    err += 2 * dx;
                    y0 += sy;
                }
            }
            if (!IsClear(x0, y0))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Float version on the XZ plane that can clip wall corners. It enters each cell the segment
    /// crosses, one boundary at a time. It accepts a blocked cell when the line passes that cell's
    /// corner closely enough and the cell beside it is clear.
    /// </summary>
    public bool LOS(Vector3 from, Vector3 to, float cornerCut)
    {
        float x0 = from.x;
        float y0 = from.z;

        float x1 = to.x;
        float y1 = to.z;

        float dx = x1 - x0;
        float dy = y1 - y0;

        int sx = dx < 0 ? -1 : 1;
        int sy = dy < 0 ? -1 : 1;

        dx *= sx;
        dy *= sy;

        dx -= 0.001f; // Don't overshoot due to floating point issues
        dy -= 0.001f;

        // err is a cross product with the unnormalised direction, so err divided by the segment
        // length is the distance from the line to the corner being passed. Scaling cornerCut by
        // the length lets err be compared with it in tile units.
        float cornercutLimit = cornerCut * Mathf.Sqrt(dx * dx + dy * dy);

        int x = Mathf.FloorToInt(x0);
        int y = Mathf.FloorToInt(y0);
        float decimalX = x0 - x;
        float decimalY = y0 - y;
        if (sx >= 0)
        {
            decimalX = 1 - decimalX;
        }
        if (sy >= 0)
        {
            decimalY = 1 - decimalY;
        }
        // err > 0 means the line reaches the next x boundary before the next y boundary (decimalX
        // / dx < decimalY / dy). From (0.5, 0.5) to (2.5, 1.5), err starts at 0.5 and the walk
        // enters (1,0), (1,1) and then (2,1), which is 3 crossings.
        float err = dx * decimalY - dy * decimalX;


        int distInFullTiles = Mathf.Abs(Mathf.FloorToInt(x1) - x) + Mathf.Abs(Mathf.FloorToInt(y1) - Mathf.FloorToInt(y0));

        if (!IsClear(x, y))
        {
            return false;
        }

        for (int i = 0; i < distInFullTiles; i++)
        {

            if (err > 0)
            {
                x += sx;

                if (!IsClear(x, y))
                {
                    if (err > cornercutLimit || !IsClear(x, y + sy))
                    {
                        return false;
                    }
                }

                err -= dy;
            }
            else
            {
                y += sy;
                if (!IsClear(x, y))
                {
                    if (err < -cornercutLimit || !IsClear(x + sx, y))
                    {
                        return false;
                    }
                }

                err += dx;
            }
        }
        return true;
    }

    Queue<CompactTile> breadthFirstQueue = new Queue<CompactTile>();
    /// <summary>
    /// Breadth-first search in all eight directions for the nearest tile that is empty or already
    /// holds actor, starting with from itself. Every tile's whichList is reset first. Only
    /// out-of-range and SolidWall tiles are skipped, so other non-Floor types can be returned, and
    /// diagonals are taken without corner checks. Returns null if from is null or no tile
    /// qualifies.
    /// </summary>
    public CompactTile FindNearestVacantFor(CompactTile from, Actor actor)
    {

        for (int i = 0; i < tiles.Length; i++)
        {
            tiles[i].whichList = CompactTile.WhichList.None;
        }
        breadthFirstQueue.Clear();
        breadthFirstQueue.Enqueue(from);
        while (breadthFirstQueue.Count != 0)
        {
            CompactTile currentTile = breadthFirstQueue.Dequeue();
            if (currentTile == null)
            {
                return null;
            }
            if (currentTile.occupiesMe == null || currentTile.occupiesMe == actor)
            {
                return currentTile;
            }
            currentTile.whichList = CompactTile.WhichList.Closed;

            AddBreadthFirstNeighbour(currentTile, 1, 0);
            AddBreadthFirstNeighbour(currentTile, 1, 1);
            AddBreadthFirstNeighbour(currentTile, 0, 1);
            AddBreadthFirstNeighbour(currentTile, -1, 1);
            AddBreadthFirstNeighbour(currentTile, -1, 0);
            AddBreadthFirstNeighbour(currentTile, -1, -1);
            AddBreadthFirstNeighbour(currentTile, 0, -1);
            AddBreadthFirstNeighbour(currentTile, 1, -1);
        }

        return null;
    }

    void AddBreadthFirstNeighbour(CompactTile currentTile, int offX, int offY)
    {
        CompactTile tile = GetTile(currentTile.x + offX, currentTile.y + offY);
        if (tile == null
         || tile.whichList != CompactTile.WhichList.None
         || tile.type == TileType.SolidWall)
        {
            return;
        }
        tile.whichList = CompactTile.WhichList.Open;
        breadthFirstQueue.Enqueue(tile);
    }

    /// <summary>
    /// A* over the neighbour graph from InitNearTiles. Returns the tiles from from to to, both
    /// included. Returns null when either is null, when from is not Floor, or when to cannot be
    /// reached. avoidCreeps is kept in a field because AddNeighbours and AddTile read it.
    /// </summary>
    public CompactTile[] FindShortestPath(CompactTile from, CompactTile to, bool avoidCreeps)
    {
        if (from == null || to == null)
        {
            return null;
        }
        this.avoidCreeps = avoidCreeps;

        // Only usedTiles need resetting, since the search moves solely through nearTiles, which
        // hold navigable tiles only.
        for (int i = 0; i < usedTileCount; i++)
        {
            CompactTile t = usedTiles[i];
            if (t.type == TileType.SolidWall)
            {
                t.whichList = CompactTile.WhichList.Closed;
            }
            else
            {
                t.whichList = CompactTile.WhichList.None;
            }
        }
        openSetCount = 0;
        target = to;

        int x = from.x;
        int y = from.y;

        // Seeds the search with cost 0 and no parent. AddTile rejects a non-Floor start, which
        // leaves the open set empty so the loop ends at once.
        AddTile(x, y, null, 0);

        bool done = false;
        bool success = false;
        while (!done)
        {
            CompactTile current = RemoveLowestFInOpen();
            if (current == null)
            {
                done = true;
                continue;
            }
            // The goal counts as reached when it is taken from the open set, not when it is first
            // found, so a cheaper route found meanwhile can still replace its parent.
            if (current == to)
            {
                success = true;
                done = true;
                continue;
            }
            current.whichList = CompactTile.WhichList.Closed;
            AddNeighbours(current);
        }
        if (success)
        {
            List<CompactTile> tmpResult = new List<CompactTile>();
            // Parent links run from to back to from, whose parent is null. They are collected
            // backwards and then reversed, so [to, mid, from] becomes [from, mid, to].
            for (CompactTile current = to; current != null; current = current.parent)
            {
                tmpResult.Add(current);
            }

            int count = tmpResult.Count;
            CompactTile[] result = new CompactTile[count];
            for (int i = count; i > 0; i--)
            {
                result[(count - i)] = tmpResult[i - 1];
            }
            return result;
        }
        return null;
    }

    /// <summary>
    /// Linear scan for the smallest Fscore, then swap-remove with the last entry, so the open set
    /// stays unordered. Ties keep the earliest index, and a tile whose Fscore is not below 10000000
    /// is never picked; when none is picked, null ends the search.
    /// </summary>
    CompactTile RemoveLowestFInOpen()
    {
        float bestF = 10000000;
        int bestIndex = -1;
        for (int i = 0; i < openSetCount; i++)
        {
            CompactTile t = openSet[i];
            if (t.Fscore < bestF)
            {
                bestF = t.Fscore;
                bestIndex = i;
            }
        }
        if (bestIndex > -1)
        {
            CompactTile result = openSet[bestIndex];
            openSet[bestIndex] = openSet[openSetCount - 1];
            openSetCount--;
            return result;
        }
        return null;
    }

    /// <summary>
    /// Relaxes each precomputed neighbour. Cost is the parent's Gscore plus the step cost plus a
    /// penalty: 0.2 × BlockValue with avoidCreeps, otherwise 3 for an occupied tile. For example, G
    /// 2 with a diagonal into an occupied tile and avoidCreeps off gives 2 + 1.4 + 3 = 6.4. The
    /// heuristic is the straight-line tile distance to target, and closed tiles are never reopened.
    /// </summary>
    void AddNeighbours(CompactTile parent)
    {
        float g = parent.Gscore;

        for (int i = 0; i < parent.nearTiles.Length; i++)
        {
            CompactTile tile = parent.nearTiles[i];
            float tileCost = g + parent.nearDists[i];

            if (tile.whichList == CompactTile.WhichList.Closed)
            {
                continue;
            }
            if (avoidCreeps)
            {
                tileCost += tile.BlockValue() * 0.2f;
            }
            else if (tile.occupiesMe != null)
            {
                tileCost += moveAroundCreepPathCost;
            }

            if (tile.whichList != CompactTile.WhichList.Open)
            {
                tile.whichList = CompactTile.WhichList.Open;
                openSet[openSetCount++] = tile;
                tile.Gscore = tileCost;
                tile.parent = parent;

                Vector2 dist = new Vector2(tile.x - target.x, tile.y - target.y);
                tile.Hscore = dist.magnitude;
                tile.Fscore = tile.Gscore + tile.Hscore;
            }
            else if (tileCost < tile.Gscore)
            {
                tile.Gscore = tileCost;
                tile.Fscore = tile.Gscore + tile.Hscore;
                tile.parent = parent;
            }
        }
    }

    bool AddTile(int xx, int yy, CompactTile parent, float cost)
    {
        CompactTile tile = GetTile(xx, yy);
        if (tile == null)
        {
            return false;
        }
        return AddTile(tile, parent, cost);
    }

    /// <summary>
    /// Used for the start tile. Accepts Floor tiles only, applies the same occupancy penalty as
    /// AddNeighbours, and returns true even for a closed tile.
    /// </summary>
    bool AddTile(CompactTile tile, CompactTile parent, float cost)
    {
        if (tile.type != TileType.Floor)
        {
            return false;
        }
        if (tile.whichList != CompactTile.WhichList.Closed)
        {
            if (avoidCreeps)
            {
                cost += tile.BlockValue() * 0.2f;
            }
            else if (tile.occupiesMe != null)
            {
                cost += moveAroundCreepPathCost;
            }

            if (tile.whichList != CompactTile.WhichList.Open)
            {
                tile.whichList = CompactTile.WhichList.Open;
                openSet[openSetCount++] = tile;
                tile.Gscore = cost;
                tile.parent = parent;

                Vector2 dist = new Vector2(tile.x - target.x, tile.y - target.y);
                tile.Hscore = dist.magnitude;
                tile.Fscore = tile.Gscore + tile.Hscore;
            }
            else if (cost < tile.Gscore)
            {
                tile.Gscore = cost;
                tile.Fscore = tile.Gscore + tile.Hscore;
                tile.parent = parent;
            }
        }
        return true;
    }

    /// <summary>
    /// No bounds check, unlike GetTile. Callers must keep 0 ≤ x &lt; width and 0 ≤ y &lt; height,
    /// because x = width would read the first tile of the next row.
    /// </summary>
    public CompactTile FastTile(int x, int y)
    {
        return tiles[y * width + x];
    }

    /// <summary>
    /// Out-of-range cells count as blocked, and only Floor tiles count as clear.
    /// </summary>
    bool IsClear(int x, int y)
    {
        if (x < 0 || x >= width || y < 0 || y >= height)
        {
            return false;
        }
        return tiles[y * width + x].type == TileType.Floor;
    }

    public CompactTile GetTile(int xx, int yy)
    {
        CompactTile tile = null;

        if (xx >= 0 && xx < width && yy >= 0 && yy < height)
        {
            tile = tiles[yy * width + xx];
        }

        return tile;
    }

    /// <summary>
    /// Keeps x and z between the centres of the edge tiles; with width 12, x stays within 0.5 ..
    /// 11.5.
    /// </summary>
    public Vector3 ClampToMap(Vector3 pos)
    {
        pos.x = Mathf.Clamp(pos.x, 0.5f, width - 0.5f);
        pos.z = Mathf.Clamp(pos.z, 0.5f, height - 0.5f);
        return pos;
    }

    public CompactTile GetTileFromPos(Vector3 pos)
    {
        pos -= transform.position;
        return GetTile(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.z));
    }

    /// <summary>
    /// Centre of the tile at height 0.5: tile (3, 4) maps to (3.5, 0.5, 4.5) plus the map position.
    /// </summary>
    public Vector3 TileToPos(CompactTile tile)
    {
        return transform.position + new Vector3(tile.x + 0.5f, 0.5f, tile.y + 0.5f);
    }

    /// <summary>
    /// Times 10000 random Floor-to-Floor searches with avoidCreeps on, then logs total milliseconds
    /// and milliseconds per returned path tile.
    /// </summary>
    public void BenchMark()
    {
        int steps = 0;
        System.TimeSpan total = new System.TimeSpan(0);

        for (int i = 0; i < 10000; i++)
        {
            CompactTile s = GetRandomNonWallTile();
            CompactTile t = GetRandomNonWallTile();

            if (s == null || t == null)
            {
                continue;
            }

            System.DateTime dt = System.DateTime.Now;
            CompactTile[] result = FindShortestPath(s, t, true);
            if (result != null)
            {
                steps += result.Length;
            }
            total += (System.DateTime.Now - dt);

        }

        double d = total.TotalMilliseconds;
        float f = (float)d / steps;
        Debug.Log("Frame " + Time.frameCount + " Total " + d + " per length " + f);
    }
    CompactTile GetRandomNonWallTile()
    {
        for (int i = 0; i < 1000; i++)
        {
            int x = UnityEngine.Random.Range(0, width);
            int y = UnityEngine.Random.Range(0, height);

            CompactTile tile = GetTile(x, y);
            if (tile != null && tile.type == TileType.Floor)
            {
                return tile;
            }
        }
        return null;
    }
}
