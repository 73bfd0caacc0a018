/*
 * Lays square-cell grids over a room's floor and surrounding walls, and clamps a moved model's
 * position so its footprint stays inside its surface's grid. Init grids the floor panel from the
 * Canvas object's UIPanelCtrl, raycasts from its corner cells onto the Wall layer to find up to
 * four walls, grids each one and stores every panel's corner cell centres in the Boundary vectors.
 * InitSceneGrid, through CreatePoint, spawns the cells and records each panel in PanelGridDatas,
 * which the show, hide and remove methods read. SetModelMoveBoundary needs SetModelCtrl called and
 * Init run first.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class MeshGridHandler : SingletonMonoBehaviour<MeshGridHandler>
{
    /// <summary>
    /// Resources path of the prefab instantiated once for every grid cell in InitSceneGrid.
    /// </summary>
    private string resPath = "Material/Grid";
    /// <summary>
    /// Tolerance used by the SetBoundaryType methods: a first or last cell within 0.01 of a limit
    /// counts as touching it.
    /// </summary>
    private float offsetValue = 0.01f;

    /// <summary>
    /// Model being placed. ChangeGroundGridRender, HideTopOfDoorGrids, GetPointOffset and
    /// SetModelMoveBoundary read its direction, cell counts and first and last cells, so it must be
    /// set through SetModelCtrl before those run.
    /// </summary>
    private ModelController ctrl;
    /// <summary>
    /// Template material, cloned once per panel in InitSceneGrid so each panel's texture scale is
    /// independent.
    /// </summary>
    private Material GridMaterial;

    /// <summary>
    /// Write-only: there is no getter, so the controller is read only inside this class.
    /// </summary>
    public ModelController SetModelCtrl
    {
        set => ctrl = value;
    }

    /// <summary>
    /// Edge length of a cell in world units. CreatePoint divides panel extents by it, and
    /// GetPointOffset multiplies cell counts by it.
    /// </summary>
    public float GridSize = 0.2f;
    /// <summary>
    /// Thickness of each cell (its y scale) and of a top panel after InitSceneGrid rescales it.
    /// AddGridObject moves cells off their panel by half of it plus 0.001.
    /// </summary>
    public float GridThick = 0.005f;
    /// <summary>
    /// One entry per gridded panel. Entries are added in InitSceneGrid and removed only by
    /// RemoveTopGrids.
    /// </summary>
    public List<PanelGridData> PanelGridDatas = new List<PanelGridData>();

    /// <summary>
    /// Cached shader property id used by SetWallTexture; the grid texture itself is scaled through
    /// "_MainTex" instead.
    /// </summary>
    protected static readonly int baseMap = Shader.PropertyToID("_BaseMap");

    /// <summary>
    /// Each boundary packs two coordinates of a panel's first cell centre followed by the same two
    /// of its last cell centre. A wall boundary keeps its previous value, zero at first, when the
    /// raycast for that wall hits nothing.
    /// </summary>
    public Vector4 BoundaryF;
    public Vector4 BoundaryB;
    public Vector4 BoundaryL;
    public Vector4 BoundaryR;
    public Vector4 BoundaryBottom;

    /// <summary>
    /// Everything after the floor runs inside the floor's callback, which CreatePoint invokes
    /// synchronously, so the floor, up to four walls and all boundaries are set before Init
    /// returns. PanelGridDatas is not cleared here, so a second call adds a second set of cells and
    /// panels.
    /// </summary>
    public void Init()
    {
        if (GridMaterial == null)
        {
            // Loaded only on the first call; later calls reuse the material.
            GridMaterial = Resources.Load<Material>("Material/PMaterial");
        }

        GameObject last = null;
        GameObject first = null;
        // Requires a GameObject named "Canvas" carrying UIPanelCtrl. Its Ground object is both the
        // floor panel and the parent of the floor cells.
        var Ground = GameObject.Find("Canvas").GetComponent<UIPanelCtrl>().Ground;
        InitSceneGrid(Ground, Ground.transform, ObjectDirection.Ground, 
            (lists) => {
                AddGridObject(lists, ObjectDirection.Ground);
                // Indexing the first and last entries means the floor must yield at least one
                // cell.
                first = lists[0].gameObject;
                last = lists[lists.Count - 1].gameObject;
                // By CreatePoint's order this is (smallest x, largest z, largest x, smallest z) of
                // the floor cell centres.
                BoundaryBottom = new Vector4(first.transform.position.x, first.transform.position.z, last.transform.position.x, last.transform.position.z);
                // The wall callbacks reassign first and last, so the floor corners are kept for the
                // raycasts.
                Transform floorFirst = first.transform;
                Transform floorLast = last.transform;
                if (first != null)
                {
                    // Forward and Left walls are sought from the floor's first corner, Back and
                    // Right from its last. On a miss InitSceneGrid returns at once, so that wall
                    // gets no cells and its boundary is not updated.
                    var forward = RaycastBackObject(floorFirst, Vector3.forward);
                    InitSceneGrid(forward, forward?.transform, ObjectDirection.Forward, (g) => {
                        AddGridObject(g, ObjectDirection.Forward);
                        first = g[0].gameObject;
                        last = g[g.Count - 1].gameObject;
                        // For Forward and Back walls CreatePoint's order gives (smallest x,
                        // largest y, largest x, smallest y).
                        BoundaryF = new Vector4(first.transform.position.x, first.transform.position.y, last.transform.position.x, last.transform.position.y);
                    });
                    var left = RaycastBackObject(floorFirst, Vector3.left);
                    InitSceneGrid(left, left?.transform, ObjectDirection.Left, (g) => {
                        AddGridObject(g, ObjectDirection.Left);
                        first = g[0].gameObject;
                        last = g[g.Count - 1].gameObject;
                        // For Left and Right walls the first cell has the largest z and smallest
                        // y, so this is (largest z, smallest y, smallest z, largest y).
                        BoundaryL = new Vector4(first.transform.position.z, first.transform.position.y, last.transform.position.z, last.transform.position.y);
                    });
                }

                // If the wall callbacks above ran, last now refers to the Left wall's last cell
                // rather than the floor's. The raycasts below still start from floorLast.
                if (last != null)
                {
                    var back = RaycastBackObject(floorLast, Vector3.back);
                    InitSceneGrid(back, back?.transform, ObjectDirection.Back, (g) => {
                        AddGridObject(g, ObjectDirection.Back);
                        first = g[0].gameObject;
                        last = g[g.Count - 1].gameObject;
                        BoundaryB = new Vector4(first.transform.position.x, first.transform.position.y, last.transform.position.x, last.transform.position.y);
                    });
                    var right = RaycastBackObject(floorLast, Vector3.right);
                    InitSceneGrid(right, right?.transform, ObjectDirection.Right, (g) => {
                        AddGridObject(g, ObjectDirection.Right);
                        first = g[0].gameObject;
                        last = g[g.Count - 1].gameObject;
                        BoundaryR = new Vector4(first.transform.position.z, first.transform.position.y, last.transform.position.z, last.transform.position.y);
                    });
                }

                // Grids start hidden, and ChangeGroundGridRender shows them per direction. This
                // runs only when the floor produced a grid.
                HideAllGrids();
            });
    }

    /// <summary>
    /// Casts an unlimited ray from startPoint against the Wall layer only and returns the
    /// GameObject of the nearest collider hit, or null. The direction is rotated by this handler's
    /// own transform, while CreatePoint and AddGridObject always work in world axes.
    /// </summary>
    private GameObject RaycastBackObject(Transform startPoint, Vector3 dir)
    {
        RaycastHit hit;
        if (Physics.Raycast(startPoint.position, base.transform.TransformDirection(dir), out hit, float.PositiveInfinity, LayerMask.GetMask("Wall")))
        {
            return hit.collider.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Moves each cell by GridThick / 2 + 0.001, which is 0.0035 with the defaults, so a cell ends
    /// just past the plane through its panel's position. The floor moves up in +y. Each wall moves
    /// against its named world direction: Forward cells move in -z, Back in +z, Left in +x and
    /// Right in -x.
    /// </summary>
    private void AddGridObject(List<GroundGridItem> lists, ObjectDirection dir) {
        float offset = GridThick / 2 + 0.001f;
        var startPos = Vector3.zero;
        for (int i = 0; i < lists.Count; i++) {
            startPos = lists[i].transform.position;
            switch (dir) { 
                case ObjectDirection.Ground:
                    lists[i].transform.position = new Vector3(startPos.x, startPos.y + offset, startPos.z);
                    break;
                case ObjectDirection.Forward:
                    lists[i].transform.position = new Vector3(startPos.x, startPos.y, startPos.z - offset);
                    break;
                case ObjectDirection.Back:
                    lists[i].transform.position = new Vector3(startPos.x, startPos.y, startPos.z + offset);
                    break;
                case ObjectDirection.Left:
                    lists[i].transform.position = new Vector3(startPos.x + offset, startPos.y, startPos.z);
                    break;
                case ObjectDirection.Right:
                    lists[i].transform.position = new Vector3(startPos.x - offset, startPos.y, startPos.z);
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing when gridPanel is null or has no MeshFilter; the callback never runs in those
    /// cases. A top panel (isTop) is rescaled to fit its cells and its own MeshRenderer gets the
    /// grid material. Other panels use their first child's renderer. Cells are parented to parent,
    /// which Init sets to the panel's own transform.
    /// </summary>
    public void InitSceneGrid(GameObject gridPanel, Transform parent, ObjectDirection dir, Action<List<GroundGridItem>> callback = null, bool isTop = false) {
        if (gridPanel == null)
            return;
        List<GroundGridItem> dataList = new List<GroundGridItem>();
        var mf = gridPanel.GetComponent<MeshFilter>();
        if (mf != null)
        {
            // Mesh bounds are in local space, so multiplying by localScale gives the panel's
            // extent on each axis. For example, a 10 x 0.1 x 10 mesh at scale 0.4 gives 4 x 0.04 x
            // 4. Scale inherited from parents is not included.
            float valueX = mf.mesh.bounds.size.x * gridPanel.transform.localScale.x;
            float valueZ = mf.mesh.bounds.size.z * gridPanel.transform.localScale.z;
            float valueY = mf.mesh.bounds.size.y * gridPanel.transform.localScale.y;

            // CreatePoint calls back at once with the cell centres and the column and row counts,
            // so everything below completes before InitSceneGrid returns.
            CreatePoint(valueZ, valueX, valueY, dir, gridPanel.transform, (list, wC, hC) => {
                PanelGridData data = new PanelGridData();
                data.Dir = dir;
                data.IsTop = isTop;
                data.Panel = gridPanel;
                data.widthCount = wC;
                data.hightCount = hC;
                Vector2 size = default;
                Vector3 euler = default;
                MeshRenderer renderer;
                if (isTop)
                {
                    // Sets the top panel's scale to whole cells. For example, 5 columns and 3 rows
                    // of 0.2 give x 1.0 and z 0.6, so a size that was not a multiple of GridSize
                    // is rounded up.
                    gridPanel.transform.localScale = new Vector3(wC * GridSize, GridThick, hC * GridSize);
                }
                switch (dir)
                {
                    case ObjectDirection.Ground:
                        euler = Vector3.zero;
                        // One texture tile covers 2 x 2 cells, so 5 columns tile 2.5 times.
                        size = new Vector2(wC / 2f, hC / 2f);
                        break;
                    case ObjectDirection.Left:
                    case ObjectDirection.Right:
                        // The prefab's thin y axis is turned to point across the wall: 90 degrees
                        // about z for Left and Right, about x for Forward and Back. Left and Right
                        // also swap the texture scale axes, because their columns run along y.
                        euler = new Vector3(0, 0, 90);
                        size = new Vector2(hC / 2f, wC / 2f);
                        break;
                    case ObjectDirection.Forward:
                    case ObjectDirection.Back:
                        euler = new Vector3(90, 0, 0);
                        size = new Vector2(wC / 2f, hC / 2f);
                        break;
                }
                for (int i = 0; i < list.Count; i++) {
                    GameObject item = GameObject.Instantiate(Resources.Load<GameObject>(resPath));
                    item.layer = LayerMask.NameToLayer("Grid");
                    item.transform.position = list[i];
                    item.transform.localEulerAngles = euler;
                    item.transform.localScale = new Vector3(GridSize, GridThick, GridSize);
                    // Assigning parent keeps the world position, rotation and scale set above, and
                    // Unity adjusts the local values to the panel's transform.
                    item.transform.parent = parent;
                    GroundGridItem itemData = item.AddComponent<GroundGridItem>();
                    // i is the cell's place in CreatePoint's row-major order, with the first row
                    // first.
                    itemData.Init(i, isTop, dir);
                    dataList.Add(itemData);
                }
                 
                if (isTop)
                {
                    renderer = gridPanel.GetComponent<MeshRenderer>();
                }
                else {
                    // Non-top panels carry the grid material on their first child, so the panel's
                    // own renderer remains the one SetWallTexture changes.
                    renderer = gridPanel.transform.GetChild(0).GetComponent<MeshRenderer>();
                }
                data.Renderer = renderer;
                data.GridItems.AddRange(dataList);

                // The material is cloned per panel, so the texture scale set next affects only
                // this panel.
                renderer.material = GameObject.Instantiate(GridMaterial);
                renderer.material.SetTextureScale("_MainTex", size);
                // The panel is registered before the callback runs, so Init's boundary code and
                // later lookups see it in PanelGridDatas.
                PanelGridDatas.Add(data);
                callback?.Invoke(dataList);
            });
        }
    }

    /// <summary>
    /// Computes the centres of GridSize cells laid over a panel centred on trans.position, in world
    /// axes; the panel's rotation is not applied. Each direction uses the two extents in its plane:
    /// x and z for the floor, y and z for Left and Right, x and y for Forward and Back. The third
    /// coordinate of every point is the panel's own position on that axis.
    /// </summary>
    public void CreatePoint(float valueZ, float valueX, float valueY, ObjectDirection dir, Transform trans, Action<List<Vector3>, int, int> callback)
    {
        List<Vector3> list = new List<Vector3>();
        float startX = valueX;
        float startZ = valueZ;
        int columnCount = 0;
        int rowCount = 0;
        double columnRemainder = 0;
        double rowRemainder = 0;
        switch (dir)
        {
            case ObjectDirection.Ground:
                // The floats are converted to decimal, which rounds them to at most seven
                // significant digits. Exact multiples then divide cleanly: 1.0 / 0.2 gives count 5
                // with remainder 0.
                columnRemainder = (double)((decimal)valueX % (decimal)GridSize);
                columnCount = (int)((decimal)valueX / (decimal)GridSize);

                rowRemainder = (double)((decimal)valueZ % (decimal)GridSize);
                rowCount = (int)((decimal)valueZ / (decimal)GridSize);
                break;
            case ObjectDirection.Left:
            case ObjectDirection.Right:
                columnRemainder = (double)((decimal)valueY % (decimal)GridSize);
                columnCount = (int)((decimal)valueY / (decimal)GridSize);

                rowRemainder = (double)((decimal)valueZ % (decimal)GridSize);
                rowCount = (int)((decimal)valueZ / (decimal)GridSize);
                break;
            case ObjectDirection.Forward:
            case ObjectDirection.Back:
                columnRemainder = (double)((decimal)valueX % (decimal)GridSize);
                columnCount = (int)((decimal)valueX / (decimal)GridSize);

                rowRemainder = (double)((decimal)valueY % (decimal)GridSize);
                rowCount = (int)((decimal)valueY / (decimal)GridSize);
                break;
        }
        // A partial cell counts as a whole one, so the grid can overhang the panel. A 1.1-wide
        // panel with GridSize 0.2 gives 5 columns with remainder 0.1, so 6 columns spanning 1.2,
        // centred with 0.05 overhang per side. A zero extent gives count 0, and the loops below
        // add no points.
        if (columnRemainder > 0)
            columnCount++;
        if (rowRemainder > 0)
            rowCount++;

        // Rows run from the top (+j) down and columns from left to right, centred on the panel
        // position; with rowCount = 3 the offsets are 1, 0, -1 cells. The first point in the list
        // is therefore the top-left corner and the last point is the bottom-right corner, which
        // Init relies on.
        for (float j = (rowCount - 1f) / 2f; j >= -(rowCount - 1f) / 2f; j--)
        {
            startZ = trans.position.z + j * GridSize;
            for (float i = -(columnCount - 1f) / 2f; i <= (columnCount - 1f) / 2f; i++)
            {
                startX = trans.position.x + i * GridSize;
                switch (dir)
                {
                    case ObjectDirection.Ground:
                        list.Add(new Vector3(startX, trans.position.y, startZ));
                        break;
                    case ObjectDirection.Left:
                    case ObjectDirection.Right:
                        // For side walls the column index moves along y and the row index along z,
                        // so every point lies in the plane x = panel x.
                        startX = trans.position.y + i * GridSize;
                        list.Add(new Vector3(trans.position.x, startX, startZ));
                        break;
                    case ObjectDirection.Forward:
                    case ObjectDirection.Back:
                        // For Forward and Back walls the row index moves along y, reusing startZ,
                        // so every point lies in the plane z = panel z.
                        startZ = trans.position.y + j * GridSize;
                        list.Add(new Vector3(startX, startZ, trans.position.z));
                        break;
                }
            }
        }
        // The callback receives the columns first, then the rows; InitSceneGrid stores them as
        // widthCount and hightCount.
        callback?.Invoke(list, columnCount, rowCount);
    }

    //显示地面网格
    public void ChangeGroundGridRender()
    {
        // Hides every panel, then shows the first non-top panel with the model's direction
        // together with each of its cells. The lookup reads ctrl before the null test below, so
        // ctrl must already be set.
        HideAllGrids();
        var Data = PanelGridDatas.Find(Q => Q.Dir == ctrl.ModelDirType && !Q.IsTop);
        if (Data != null)
        {
            Data.Renderer.gameObject.SetActive(true);
            for (int j = 0; j < Data.GridItems.Count; j++)
            {
                Data.GridItems[j].gameObject.SetActive(true);
            }
        }
        // Every top panel in the same direction is shown too, except a panel holding a cell whose
        // model has the current model's ResData.Id. Only top panels' renderer objects are toggled
        // here, not their cells.
        if (ctrl != null && ctrl.propCom.canSetOnOther) //家具可放在组合上
        {
            var DataList = PanelGridDatas.Where(Q => Q.Dir == ctrl.ModelDirType && Q.IsTop).ToList();
            for (int i = 0; i < DataList.Count; i++)
            {
                DataList[i].Renderer.gameObject.SetActive(true);
                for (int j = 0; j < DataList[i].GridItems.Count; j++)
                {
                    var item = DataList[i].GridItems[j];
                    if (item.ModelCtrl != null && item.ModelCtrl.ResData.Id == ctrl.ResData.Id)
                    {
                        DataList[i].Renderer.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    //隐藏所有网格
    public void HideAllGrids()
    {
        // Deactivates only the object carrying each panel's grid renderer: the panel itself for
        // top panels, its first child otherwise. It does not change the cells' own active state.
        for (int i = 0; i < PanelGridDatas.Count; i++)
        {
            PanelGridDatas[i].Renderer.gameObject.SetActive(false);
        }
    }

    //隐藏墙面网格
    public void HideTopOfDoorGrids()
    {
        // Works on the first tracked panel whose direction matches the model. When the direction
        // is Ground, no case applies and nothing changes.
        var Data = PanelGridDatas.Find(Q => Q.Dir == ctrl.ModelDirType);
        if (Data != null)
        {
            switch (ctrl.ModelDirType)
            {
                case ObjectDirection.Left:
                case ObjectDirection.Right:
                    {
                        // Cells are stored row by row, so this hides the first hightCount - hCount
                        // rows. With widthCount 10, hightCount 8 and hCount 3 the first 50 cells
                        // are hidden and the last 3 rows stay. When hCount is at least hightCount,
                        // max is zero or negative and nothing is hidden.
                        int max = Data.widthCount * (Data.hightCount - ctrl.hCount);
                        for (int i = 0; i < max; i++)
                        {
                            Data.GridItems[i].gameObject.SetActive(false);
                        }
                        break;
                    }
                case ObjectDirection.Forward:
                case ObjectDirection.Back:
                    // Example with hightCount 8, widthCount 10 and hCount 3: Index 25 is row 5
                    // from the bottom, above 3, so it is hidden. Index 60 is row 1 from the
                    // bottom, so it is kept. Bottom rows 0 to 3 stay visible.
                    for (int i = 0; i < Data.GridItems.Count; i++)
                    {
                        // Cells are stored top row first, so the row counted from the bottom is
                        // rows - 1 - Index / widthCount. The snapped door stands one row up, so its
                        // top row is row hCount and the rows past it are above the door.
                        if (Data.hightCount - 1 - Data.GridItems[i].Index / Data.widthCount > ctrl.hCount)
                        {
                            Data.GridItems[i].gameObject.SetActive(false);
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The last top panel found holding a cell of the model passed to RemoveTopGrids; it is reset
    /// at the start of each call.
    /// </summary>
    private PanelGridData _destroyTop;
    //移除组合上的网格
    public void RemoveTopGrids(ModelController item)
    {
        // Destroys each top-panel cell in the item's direction whose model has the item's
        // ResData.Id, and drops each panel that had such a cell from PanelGridDatas. Panel objects
        // and their other cells are left in place. GameObject.Destroy takes effect only after the
        // current update loop.
        _destroyTop = null;
        var topPanels = PanelGridDatas.Where(Q => Q.Dir == item.ModelDirType && Q.IsTop).ToList();
        for (int i = 0; i < topPanels.Count; i++)
        {
            for (int j = 0; j < topPanels[i].GridItems.Count; j++)
            {
                var itemData = topPanels[i].GridItems[j];
                if (itemData.ModelCtrl != null && itemData.ModelCtrl.ResData.Id == item.ResData.Id)
                {
                    GameObject.Destroy(itemData.gameObject);
                    _destroyTop = topPanels[i];
                }
            }
            // Only the top panel on the removed item leaves the tracking list.
            if (topPanels[i] == _destroyTop)
            {
                PanelGridDatas.Remove(topPanels[i]);
            }
        }
        // The loop has already removed this panel, so this List.Remove finds nothing and returns
        // false.
        if (_destroyTop != null)
        {
            PanelGridDatas.Remove(_destroyTop);
        }
    }

    public void SetWallTexture(Texture texture)
    {
        // Acts on the own MeshRenderer of every panel whose direction is not Ground, including top
        // panels on walls. For non-top walls this is not the grid renderer, which sits on the
        // first child. Reading .material gives the renderer its own material instance. Each such
        // panel must have a MeshRenderer.
        for (int i = 0; i < PanelGridDatas.Count; i++)
        {
            if (PanelGridDatas[i].Dir != ObjectDirection.Ground)
            {
                PanelGridDatas[i].Panel.GetComponent<MeshRenderer>().material.SetTexture(baseMap, texture);
            }
        }
    }

    #region 获取模型到板子的偏移值
    /// <summary>
    /// Snaps the model's angle to 0, 90, 180 or 270 for SetModelMoveBoundary's switch, using euler
    /// y on the floor and euler z on walls. After truncation to int, (0,45] maps to 0, (45,135] to
    /// 90, (135,225] to 180, (225,315] to 270, and above 315 to 0. For example, 100 becomes 90 and
    /// 44.9 becomes 0. Negative angles pass through unchanged and match no case.
    /// </summary>
    private float GetCurrModelRotY(Vector3 eulerAngles, ObjectDirection dirType)
    {
        float value = 0;
        switch (dirType) {
            case ObjectDirection.Ground:
                {
                    value = eulerAngles.y;
                    break;
                }
            case ObjectDirection.Forward:
            case ObjectDirection.Back:
            case ObjectDirection.Left:
            case ObjectDirection.Right:
                {
                    value = eulerAngles.z;
                    break;
                }
        }
        value = GetEulerAnglesY((int)value, 0, 45, true);
        value = GetEulerAnglesY((int)value, 45, 90, false);
        value = GetEulerAnglesY((int)value, 90, 135, true);
        value = GetEulerAnglesY((int)value, 135, 180, false);
        value = GetEulerAnglesY((int)value, 180, 225, true);
        value = GetEulerAnglesY((int)value, 225, 270, false);
        value = GetEulerAnglesY((int)value, 270, 315, true);
        if (value > 315)
        {
            value = 0;
        }
        return value;
    }

    /// <summary>
    /// Values equal to min or outside (min, max] are returned unchanged, so a value snapped by one
    /// step is not moved again by the next step in GetCurrModelRotY.
    /// </summary>
    private int GetEulerAnglesY(int value, int min, int max, bool isMin) {
        if (value > min && value <= max) {
            if (isMin)
                value = min;
            else
                value = max;
        }
        return value;
    }
    #endregion

    #region 移动范围限制
    /// <summary>
    /// Turns the model's cell counts into the margins SetModelMoveBoundary keeps from each limit:
    /// (x, y) from wCount and (z, w) from hCount. An even count splits into count / 2 and count / 2
    /// - 1 cells; an odd count gives count / 2 rounded down on both sides. With GridSize 0.2,
    /// wCount 4 gives (0.4, 0.2) and wCount 3 gives (0.2, 0.2).
    /// </summary>
    private Vector4 GetPointOffset() {
        int x = ctrl.wCount % 2;
        int y = ctrl.hCount % 2;
        float value = ctrl.wCount / 2f;
        int nx = 0;
        int ny = 0;
        if (x == 0)
        {
            nx = (int)value;
            ny = (int)value - 1;
        }
        else {
            nx = Mathf.FloorToInt(value);
            ny = Mathf.FloorToInt(value);
        }
        value = ctrl.hCount / 2f;
        int nz = 0;
        int nw = 0;
        if (y == 0)
        {
            nz = (int)value;
            nw = (int)value - 1;
        }
        else {
            nz = Mathf.FloorToInt(value);
            nw = Mathf.FloorToInt(value);
        }
        return new Vector4(nx, ny, nz, nw) * GridSize;
    }

    /// <summary>
    /// Returns the proposed position with its two in-plane coordinates clamped: (z, x) on the
    /// floor, (y, x) on Forward and Back, (y, z) on Left and Right. The third coordinate is never
    /// changed. Each snapped rotation reorders the surface's boundary and the margins into the
    /// layout one SetBoundaryType method expects. With no model, or a rotation matching no case,
    /// the position comes back unchanged.
    /// </summary>
    public Vector3 SetModelMoveBoundary(ObjectDirection dir, Vector3 groundPos, Vector3 eulerAngles)
    {
        float x = groundPos.x;
        float y = groundPos.y;
        float z = groundPos.z;
        if (ctrl == null)
            return new Vector3(x,y,z);
        // The positions of the model's FirstGrid and LastGrid decide whether it already reaches a
        // limit.
        var last = ctrl.LastGrid;
        var first = ctrl.FirstGrid;
        Vector4 boundary = Vector4.zero;
        Vector4 offset = Vector4.zero;
        Vector4 pointOffset = GetPointOffset();
        Vector2 sizeL = Vector2.zero;
        Vector2 sizeF = Vector2.zero;
        Vector2 result = Vector2.zero;
        switch (dir)
        {
            case ObjectDirection.Ground:
                result = new Vector2(groundPos.z, groundPos.x);
                sizeL = new Vector2(last.position.z, last.position.x);
                sizeF = new Vector2(first.position.z, first.position.x);
                switch (GetCurrModelRotY(eulerAngles, dir))
                {
                    // At 0 degrees the boundary becomes (largest z, smallest z, smallest x,
                    // largest x). SetBoundaryType1 reads it as the upper and lower z limits, then
                    // the lower and upper x limits, with hCount margins on z and wCount margins on
                    // x.
                    case 0:
                        offset = new Vector4(pointOffset.z, pointOffset.w, pointOffset.x, pointOffset.y);
                        boundary = new Vector4(BoundaryBottom.y, BoundaryBottom.w, BoundaryBottom.x, BoundaryBottom.z);
                        (z, x) = SetBoundaryType1(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 90:
                        // At 90 degrees the margins swap axes, so wCount margins now limit z and
                        // hCount margins limit x. The boundary (largest z, smallest z, largest x,
                        // smallest x) fits SetBoundaryType2.
                        offset = new Vector4(pointOffset.x, pointOffset.y, pointOffset.z, pointOffset.w);
                        boundary = new Vector4(BoundaryBottom.y, BoundaryBottom.w, BoundaryBottom.z, BoundaryBottom.x);
                        (z, x) = SetBoundaryType2(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 180:
                        offset = new Vector4(pointOffset.z, pointOffset.w, pointOffset.x, pointOffset.y);
                        boundary = new Vector4(BoundaryBottom.w, BoundaryBottom.y, BoundaryBottom.z, BoundaryBottom.x);
                        (z, x) = SetBoundaryType3(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 270:
                        offset = new Vector4(pointOffset.x, pointOffset.y, pointOffset.z, pointOffset.w);
                        boundary = new Vector4(BoundaryBottom.w, BoundaryBottom.y, BoundaryBottom.x, BoundaryBottom.z);
                        (z, x) = SetBoundaryType4(sizeF, sizeL, result, boundary, offset);
                        break;
                }
                break;
            // Walls follow the same scheme with y as the first coordinate. For example, Forward at
            // 0 gives (largest y, smallest y, largest x, smallest x) for SetBoundaryType2.
            case ObjectDirection.Forward:
                result = new Vector2(groundPos.y, groundPos.x);
                sizeL = new Vector2(last.position.y, last.position.x);
                sizeF = new Vector2(first.position.y, first.position.x);
                switch (GetCurrModelRotY(eulerAngles, dir))
                {
                    case 0:
                        offset = new Vector4(pointOffset.z, pointOffset.w, pointOffset.y, pointOffset.x);
                        boundary = new Vector4(BoundaryF.y, BoundaryF.w, BoundaryF.z, BoundaryF.x);
                        (y, x) = SetBoundaryType2(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 90:
                        offset = new Vector4(pointOffset.y, pointOffset.x, pointOffset.z, pointOffset.w);
                        boundary = new Vector4(BoundaryF.w, BoundaryF.y, BoundaryF.z, BoundaryF.x);
                        (y, x) = SetBoundaryType3(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 180:
                        offset = new Vector4(pointOffset.z, pointOffset.w, pointOffset.y, pointOffset.x);
                        boundary = new Vector4(BoundaryF.w, BoundaryF.y, BoundaryF.x, BoundaryF.z);
                        (y, x) = SetBoundaryType4(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 270:
                        offset = new Vector4(pointOffset.y, pointOffset.x, pointOffset.z, pointOffset.w);
                        boundary = new Vector4(BoundaryF.y, BoundaryF.w, BoundaryF.x, BoundaryF.z);
                        (y, x) = SetBoundaryType1(sizeF, sizeL, result, boundary, offset);
                        break;
                }
                break;
            case ObjectDirection.Back:
                result = new Vector2(groundPos.y, groundPos.x);
                sizeL = new Vector2(last.position.y, last.position.x);
                sizeF = new Vector2(first.position.y, first.position.x);
                switch (GetCurrModelRotY(eulerAngles, dir))
                {
                    case 0:
                        offset = new Vector4(pointOffset.z, pointOffset.w, pointOffset.y, pointOffset.x);
                        boundary = new Vector4(BoundaryB.y, BoundaryB.w, BoundaryB.x, BoundaryB.z);
                        (y, x) = SetBoundaryType1(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 90:
                        offset = new Vector4(pointOffset.y, pointOffset.x, pointOffset.z, pointOffset.w);
                        boundary = new Vector4(BoundaryB.w, BoundaryB.y, BoundaryB.x, BoundaryB.z);
                        (y, x) = SetBoundaryType4(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 180:
                        offset = new Vector4(pointOffset.z, pointOffset.w, pointOffset.y, pointOffset.x);
                        boundary = new Vector4(BoundaryB.w, BoundaryB.y, BoundaryB.z, BoundaryB.x);
                        (y, x) = SetBoundaryType3(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 270:
                        offset = new Vector4(pointOffset.y, pointOffset.x, pointOffset.z, pointOffset.w);
                        boundary = new Vector4(BoundaryB.y, BoundaryB.w, BoundaryB.z, BoundaryB.x);
                        (y, x) = SetBoundaryType2(sizeF, sizeL, result, boundary, offset);
                        break;
                }
                break;
            // Side walls clamp (y, z). At 0 degrees BoundaryL is reordered to (largest y, smallest
            // y, largest z, smallest z) for SetBoundaryType2.
            case ObjectDirection.Left:
                result = new Vector2(groundPos.y, groundPos.z);
                sizeL = new Vector2(last.position.y, last.position.z);
                sizeF = new Vector2(first.position.y, first.position.z);
                switch (GetCurrModelRotY(eulerAngles, dir))
                {
                    case 0:
                        offset = new Vector4(pointOffset.z, pointOffset.w, pointOffset.y, pointOffset.x);
                        boundary = new Vector4(BoundaryL.w, BoundaryL.y, BoundaryL.x, BoundaryL.z);
                        (y, z)= SetBoundaryType2(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 90:
                        offset = new Vector4(pointOffset.y, pointOffset.x, pointOffset.z, pointOffset.w);
                        boundary = new Vector4(BoundaryL.y, BoundaryL.w, BoundaryL.x, BoundaryL.z);
                        (y, z) = SetBoundaryType3(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 180:
                        offset = new Vector4(pointOffset.z, pointOffset.w, pointOffset.y, pointOffset.x);
                        boundary = new Vector4(BoundaryL.y, BoundaryL.w, BoundaryL.z, BoundaryL.x);
                        (y, z) = SetBoundaryType4(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 270:
                        offset = new Vector4(pointOffset.y, pointOffset.x, pointOffset.z, pointOffset.w);
                        boundary = new Vector4(BoundaryL.w, BoundaryL.y, BoundaryL.z, BoundaryL.x);
                        (y, z) = SetBoundaryType1(sizeF, sizeL, result, boundary, offset);
                        break;
                }
                break;
            // At 0 degrees BoundaryR becomes (largest y, smallest y, smallest z, largest z), which
            // is the layout SetBoundaryType1 reads.
            case ObjectDirection.Right:
                result = new Vector2(groundPos.y, groundPos.z);
                sizeL = new Vector2(last.position.y, last.position.z);
                sizeF = new Vector2(first.position.y, first.position.z);
                switch (GetCurrModelRotY(eulerAngles, dir))
                {
                    case 0:
                        offset = new Vector4(pointOffset.z, pointOffset.w, pointOffset.y, pointOffset.x);
                        boundary = new Vector4(BoundaryR.w, BoundaryR.y, BoundaryR.z, BoundaryR.x);
                        (y, z) = SetBoundaryType1(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 90:
                        offset = new Vector4(pointOffset.y, pointOffset.x, pointOffset.z, pointOffset.w);
                        boundary = new Vector4(BoundaryR.y, BoundaryR.w, BoundaryR.z, BoundaryR.x);
                        (y, z) = SetBoundaryType4(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 180:
                        offset = new Vector4(pointOffset.z, pointOffset.w, pointOffset.y, pointOffset.x);
                        boundary = new Vector4(BoundaryR.y, BoundaryR.w, BoundaryR.x, BoundaryR.z);
                        (y, z) = SetBoundaryType3(sizeF, sizeL, result, boundary, offset);
                        break;
                    case 270:
                        offset = new Vector4(pointOffset.y, pointOffset.x, pointOffset.z, pointOffset.w);
                        boundary = new Vector4(BoundaryR.w, BoundaryR.y, BoundaryR.x, BoundaryR.z);
                        (y, z) = SetBoundaryType2(sizeF, sizeL, result, boundary, offset);
                        break;
                }
                break;
        }
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// boundary.x is the upper and boundary.y the lower limit of the first coordinate; boundary.z
    /// is the lower and boundary.w the upper limit of the second. A limit applies only when the
    /// matching cell is within offsetValue of it and the move passes the limit less its margin; the
    /// coordinate is then set there. Example: limit 2.0, margin 0.4, firstPos.x 1.995 and movePos.x
    /// 1.7 give 1.6. With firstPos.x 1.8 the move passes unchanged.
    /// </summary>
    private (float, float) SetBoundaryType1(Vector2 firstPos, Vector2 lastPos, Vector2 movePos, Vector4 boundary, Vector4 offset)
    {
        var result = (movePos.x, movePos.y);
        if (firstPos.x + offsetValue >= boundary.x && movePos.x >= boundary.x - offset.x)
        {
            result.Item1 = boundary.x - offset.x;
        }
        if (lastPos.x - offsetValue <= boundary.y && movePos.x <= boundary.y + offset.y)
        {
            result.Item1 = boundary.y + offset.y;
        }
        if (firstPos.y - offsetValue <= boundary.z && movePos.y <= boundary.z + offset.z)
        {
            result.Item2 = boundary.z + offset.z;
        }
        if (lastPos.y + offsetValue >= boundary.w && movePos.y >= boundary.w - offset.w)
        {
            result.Item2 = boundary.w - offset.w;
        }
        return result;
    }

    /// <summary>
    /// Same rules as SetBoundaryType1, except that boundary.z is the upper and boundary.w the lower
    /// limit of the second coordinate.
    /// </summary>
    private (float, float) SetBoundaryType2(Vector2 firstPos, Vector2 lastPos, Vector2 movePos, Vector4 boundary, Vector4 offset)
    {
        var result = (movePos.x, movePos.y);
        if (firstPos.x + offsetValue >= boundary.x && movePos.x >= boundary.x - offset.x)
        {
            result.Item1 = boundary.x - offset.x;
        }
        if (lastPos.x - offsetValue <= boundary.y && movePos.x <= boundary.y + offset.y)
        {
            result.Item1 = boundary.y + offset.y;
        }
        if (firstPos.y + offsetValue >= boundary.z && movePos.y >= boundary.z - offset.z)
        {
            result.Item2 = boundary.z - offset.z;
        }
        if (lastPos.y - offsetValue <= boundary.w && movePos.y <= boundary.w + offset.w)
        {
            result.Item2 = boundary.w + offset.w;
        }
        return result;
    }

    /// <summary>
    /// boundary.x is the lower and boundary.y the upper limit of the first coordinate; boundary.z
    /// is the upper and boundary.w the lower limit of the second. The checks run in order, so a
    /// later hit on the same coordinate overrides an earlier one.
    /// </summary>
    private (float, float) SetBoundaryType3(Vector2 firstPos, Vector2 lastPos, Vector2 movePos, Vector4 boundary, Vector4 offset)
    {
        var result = (movePos.x, movePos.y);
        if (firstPos.x - offsetValue <= boundary.x && movePos.x <= boundary.x + offset.x)
        {
            result.Item1 = boundary.x + offset.x;
        }
        if (lastPos.x + offsetValue >= boundary.y && movePos.x >= boundary.y - offset.y)
        {
            result.Item1 = boundary.y - offset.y;
        }
        if (firstPos.y + offsetValue >= boundary.z && movePos.y >= boundary.z - offset.z)
        {
            result.Item2 = boundary.z - offset.z;
        }
        if (lastPos.y - offsetValue <= boundary.w && movePos.y <= boundary.w + offset.w)
        {
            result.Item2 = boundary.w + offset.w;
        }
        return result;
    }

    /// <summary>
    /// boundary.x and boundary.z are lower limits and boundary.y and boundary.w are upper limits,
    /// for the first and second coordinate respectively.
    /// </summary>
    private (float, float) SetBoundaryType4(Vector2 firstPos, Vector2 lastPos, Vector2 movePos, Vector4 boundary, Vector4 offset)
    {
        var result = (movePos.x, movePos.y);
        if (firstPos.x - offsetValue <= boundary.x && movePos.x <= boundary.x + offset.x)
        {
            result.Item1 = boundary.x + offset.x;
        }
        if (lastPos.x + offsetValue >= boundary.y && movePos.x >= boundary.y - offset.y)
        {
            result.Item1 = boundary.y - offset.y;
        }
        if (firstPos.y - offsetValue <= boundary.z && movePos.y <= boundary.z + offset.z)
        {
            result.Item2 = boundary.z + offset.z;
        }
        if (lastPos.y + offsetValue >= boundary.w && movePos.y >= boundary.w - offset.w)
        {
            result.Item2 = boundary.w - offset.w;
        }
        return result;
    }
    #endregion
}
