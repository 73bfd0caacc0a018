/*
 * Turns a placed room prop into an editable object. It builds a grid of small check tiles under
 * the prop's bottom face, or under its side face for wall props, stickers and doors, and shifts
 * those tiles by half a cell when their counts are even. For wall types it raycasts the prop onto
 * the nearest wall. After short delays it snaps the prop to the nearest scene grid cell through
 * the panel and records its pose for later reset. InitEvent must run first, because every later
 * method reads the fields, tiles and counts it sets up.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.UI;

public class ModelController : MonoBehaviour
{
    /// <summary>
    /// Resources path of the tile prefab, which InitBottomEvent loads once for every tile it
    /// creates.
    /// </summary>
    private string resPath = "Material/Grid";
    /// <summary>
    /// Tiles created by InitBottomEvent, kept in the order of the point list from CreatePoint; each
    /// tile receives its index from that list, and SetPropTrans reads the middle one.
    /// </summary>
    public List<GridController> GridGroup = new List<GridController>();
    /// <summary>
    /// Filled by InitTopEvent from the prop's top surface when the prop has one.
    /// </summary>
    public List<GroundGridItem> TopGridItems = new List<GroundGridItem>();

    //禁止放置放呢个
    public List<int> ProhibitGridLists = new List<int>();

    /// <summary>
    /// Tile counts from the CreatePoint callback; their parity drives SetPropOffset, and hCount
    /// also feeds the door index in SetPropTrans.
    /// </summary>
    public int wCount;
    public int hCount;

    /// <summary>
    /// Copied from MeshGridHandler in InitEvent; gridSize is the tile width and the base of the
    /// half-cell offsets, gridThick is the tile thickness.
    /// </summary>
    private float gridSize;
    private float gridThick;

    private UIPanelCtrl m_panel;

    private GameObject bottomGroup;

    /// <summary>
    /// Last and first tile of GridGroup; with a single tile both point to the same transform.
    /// </summary>
    public Transform LastGrid;
    public Transform FirstGrid;

    /// <summary>
    /// Parent of bottomGroup; SetPropOffset moves its local position, which shifts all tiles
    /// together.
    /// </summary>
    public Transform OffsetTrans;
    public Transform CurTransform;

    public Transform ModelTrans;

    public MeshFilter BottomMesh;

    /// <summary>
    /// Set true by InitEvent; while true, PropEditHandle hides the collect button.
    /// </summary>
    public bool isCreateState = true;

    public DIYModelData ResData;

    public ObjectDirection ModelDirType;

    public ScenePropComponet propCom;

    /// <summary>
    /// World y of the prop's top part, taken once at init.
    /// </summary>
    public float ModleHeight;

    /// <summary>
    /// Pose snapshot written by SetInitData and restored by ResetData.
    /// </summary>
    public Vector3 InitModelPos; 
    public Vector3 InitPos;
    public Vector3 InitRota;

    private Transform _setOnModelTrans;
    /// <summary>
    /// Write-only; ChangeOnOtherState reads the stored transform to decide the new parent.
    /// </summary>
    public Transform SetOnModel
    {
        set { _setOnModelTrans = value; }
    }

    /// <summary>
    /// Raised at the end of FinishInit, about 0.03 s after the side step completes.
    /// </summary>
    public Action FinishInitAction;

    #region 组件方法

    /// <summary>
    /// 初始化模型连接
    /// </summary>
    /// <param name="panel"></param>
    /// <param name="offset"></param>
    /// <param name="model"></param>
    public void InitEvent(UIPanelCtrl panel, Transform offset, GameObject model, ScenePropComponet com, (Vector3, ObjectDirection) euler, Material material,DIYModelData data)
    {
        // Stores the links and then runs the setup chain: top grid, bottom tiles, panel selection,
        // side placement, and finally the delayed snap and finish. If com is null, only the fields
        // are set and no tiles are built.
        m_panel = panel;
        propCom = com;
        ResData = data;

        OffsetTrans = offset;

        ModelDirType = euler.Item2;
        CurTransform = this.transform;
        ModelTrans = model.transform;

        // These must be read before InitBottomEvent, which scales every tile with them.
        gridSize = MeshGridHandler.instance.GridSize;
        gridThick = MeshGridHandler.instance.GridThick;

        isCreateState = true;

        // Ground by default; wall props, stickers and doors switch to Back so their tiles are
        // built upright on the side face.
        ObjectDirection colliderType = ObjectDirection.Ground;

        if (propCom != null)
        {
            if(propCom.Top != null)
            {
                // Turns off the top collider; the top surface still feeds TopGridItems through
                // InitTopEvent.
                propCom.Top.GetComponent<Collider>().enabled = false;
                ModleHeight = propCom.Top.position.y;
            }

            if (propCom.RoomPropType == RoomPropType.WallProp || propCom.RoomPropType == RoomPropType.WallSticker || propCom.RoomPropType == RoomPropType.Door)
            {
                colliderType = ObjectDirection.Back;
                BottomMesh = propCom.Side.GetComponent<MeshFilter>();
            }
            else
            {
                BottomMesh = propCom.Bottom.GetComponent<MeshFilter>();

                // Raises the bottom face to gridThick local height; the x and z coordinates are
                // kept.
                BottomMesh.transform.localPosition = new Vector3(BottomMesh.transform.localPosition.x, gridThick, BottomMesh.transform.localPosition.z);
            }

            // Hides the face used for the tiles, except on doors, where it stays visible.
            if (BottomMesh.GetComponent<MeshRenderer>() != null && propCom.RoomPropType != RoomPropType.Door)
            {
                BottomMesh.GetComponent<MeshRenderer>().enabled = false;
            }

            InitTopEvent();

            // The panel only selects this prop after the tiles and counts exist, so that the panel
            // can read them.
            InitBottomEvent(colliderType,material, () =>
            {
                m_panel.OnClickProp(this);
                
                InitSideEvent(euler.Item1, () =>
                {
                    // The delays keep the order fixed: the snap at 0.01 s runs before the finish
                    // at 0.03 s, and both run after the side rotation has been applied.
                    Invoke("SetPropTrans", 0.01f);
                    Invoke("FinishInit", 0.03f);
                });
                
            });
        }
    }


    /// <summary>
    /// 初始化底部Mesh连接
    /// </summary>
    /// <param name="gridType"></param>
    private void InitBottomEvent(ObjectDirection gridType,Material material,Action callback)
    {
        // Sizes come from the mesh bounds times the local scale only; for example, bounds 1×0.1×2
        // with scale (2,1,1) give _x = 2 and _z = 2. Note that CreatePoint receives z before x.
        if (BottomMesh != null)
        {
            BottomMesh.GetComponent<Collider>().enabled = true;

            // A fresh group under OffsetTrans, zeroed in position and rotation, so the tiles
            // follow the offset set later.
            bottomGroup = new GameObject("bottomGroup");
            bottomGroup.transform.SetParent(OffsetTrans);
            bottomGroup.transform.localPosition = Vector3.zero;
            bottomGroup.transform.localEulerAngles = Vector3.zero;

            float _x = BottomMesh.mesh.bounds.size.x * BottomMesh.transform.localScale.x;
            float _z = BottomMesh.mesh.bounds.size.z * BottomMesh.transform.localScale.z;
            //侧面Y应该用侧面贴图的宽度
            float _y = BottomMesh.mesh.bounds.size.y * BottomMesh.transform.localScale.y;

            MeshGridHandler.instance.CreatePoint(_z, _x, _y, gridType, BottomMesh.transform, (list, wC, hC) =>
            {
                wCount = wC;
                hCount = hC;

                // Must run after wCount and hCount are assigned, because SetPropOffset reads them.
                SetOffset();

                Vector3 rotaAngle = Vector3.zero;
                // Lays the tiles in the face's plane: flat for Ground, 90° about x for
                // Forward/Back, 90° about z for Left/Right.
                switch (gridType)
                {
                    case ObjectDirection.Ground:
                        rotaAngle = Vector3.zero;
                        break;
                    case ObjectDirection.Forward:
                    case ObjectDirection.Back:
                        rotaAngle = new Vector3(90, 0, 0);
                        break;
                    case ObjectDirection.Left:
                    case ObjectDirection.Right:
                        rotaAngle = new Vector3(0, 0, 90);
                        break;
                }

                for (int i = 0; i < list.Count; i++)
                {
                    var _go = Instantiate(Resources.Load<GameObject>(resPath));
                    _go.SetActive(true);
                    // The "Check" layer is what GetUnCheckAndProp searches for overlaps.
                    _go.layer = LayerMask.NameToLayer("Check");
                    _go.transform.SetParent(bottomGroup.transform);
                    _go.transform.localPosition = list[i];
                    _go.transform.localEulerAngles = rotaAngle;
                    // Width and depth are gridSize, height is gridThick.
                    _go.transform.localScale = new Vector3(gridSize, gridThick, gridSize);
                  _go.GetComponent<MeshRenderer>().sharedMaterial = material;
                    _go.GetComponent<Collider>().enabled = true;

                    GridController _ctrl = _go.AddComponent<GridController>();
                    _ctrl.InitEvent(i, this, ModelDirType);
                    // Tile colliders start off; SetCurrModelCollider turns them on later, and only
                    // for allowed tiles.
                    _ctrl.SetCollider(false);

                    GridGroup.Add(_ctrl);

                    if (i == 0)
                    {
                        FirstGrid = _go.transform;
                    }

                    if (i == list.Count - 1)
                    {
                        LastGrid = _go.transform;
                    }
                }

                callback?.Invoke();
            });
        }
    }

    private void InitTopEvent()
    {
        if(propCom.Top != null)
        {
            // Collects the top surface's scene grid items; the trailing true flag is passed
            // through unchanged.
            MeshGridHandler.instance.InitSceneGrid(propCom.Top.gameObject, propCom.Top, ObjectDirection.Ground, (list) =>
            {
                TopGridItems.AddRange(list);
            },true);
        }                       
    }

    /// <summary>
    /// 初始化侧面的点阵
    /// </summary>
    /// <param name="angle"></param>
    /// <param name="callback"></param>
    private void InitSideEvent(Vector3 angle, Action callback)
    {
        // Ground props need no wall placement, so the chain continues at once.
        if (ModelDirType == ObjectDirection.Ground)
        {
            callback?.Invoke();
            return;
        }

        if (propCom.RoomPropType == RoomPropType.WallProp || propCom.RoomPropType == RoomPropType.WallSticker || propCom.RoomPropType == RoomPropType.Door)
        {
            var mesh = propCom.Side.GetComponent<MeshFilter>();
            if (mesh != null)
            {
                float _y = mesh.mesh.bounds.size.y;
                _y = _y / 2;
                

                // Moves the prop to world x = 0, z = 0 and raises it by half the side mesh's
                // unscaled height; a height of 2 adds 1 to y.
                CurTransform.position = new Vector3(0, CurTransform.position.y + _y , 0);

                // SetItemToPoint invokes the callback, which only schedules the Invokes, so the
                // rotation on the next line is already set when SetPropTrans runs.
                SetItemToPoint(CurTransform.gameObject, ModelDirType, callback);

                CurTransform.localEulerAngles = angle;
            }
        }
    }
    #region 底部

    /// <summary>
    /// 设置底部中心位置
    /// </summary>
    private void SetOffset()
    {
        // Half a tile; with gridSize 0.5 this gives 0.25, so for Ground middle = (-0.25, 0, 0.25).
        float _offset = gridSize / 2;

        // Ground offsets lie in the XZ plane; every wall direction uses the XY plane.
        switch (ModelDirType)
        {
            case ObjectDirection.Ground:
                forward = new Vector3(0, 0, _offset);
                left = new Vector3(-_offset, 0, 0);
                middle = new Vector3(-_offset, 0, _offset);
                break;

            case ObjectDirection.Forward:
            case ObjectDirection.Back:
            case ObjectDirection.Left:
            case ObjectDirection.Right:
                forward = new Vector3(0, _offset, 0);
                left = new Vector3(_offset, 0, 0);
                middle = new Vector3(_offset, _offset, 0);
                break;
        }

        SetPropOffset();
    }


    private Vector3 forward = Vector3.zero;
    private Vector3 left = Vector3.zero;
    private Vector3 middle = Vector3.zero;

    /// <summary>
    /// 修改偏移
    /// </summary>
    private void SetPropOffset()
    {
        // An even count puts the group's center on a tile boundary, so it shifts by half a tile
        // along that axis: w=2,h=4 → middle; w=2,h=3 → left; w=3,h=4 → forward; w=3,h=5 leaves the
        // position as it was.
        if (wCount < hCount)
        {
            if (wCount % 2 == 0)
            {
                if (hCount % 2 == 0)
                {
                    OffsetTrans.localPosition = middle;
                }
                else
                {
                    OffsetTrans.localPosition = left;
                }
            }
            else
            {
                if (hCount % 2 == 0)
                {
                    OffsetTrans.localPosition = forward;
                }
            }
        }
        else if (wCount == hCount)
        {
            // Square grids shift only when both counts are even; odd squares keep their position.
            if (wCount % 2 == 0)
            {
                OffsetTrans.localPosition = middle;
            }
        }
        else
        {
            // When w > h: h even and w even → middle, h even and w odd → forward, h odd and w even
            // → left, both odd → unchanged.
            if (hCount % 2 == 0)
            {
                if (wCount % 2 == 0)
                {
                    OffsetTrans.localPosition = middle;
                }
                else
                {
                    OffsetTrans.localPosition = forward;
                }
            }
            else
            {
                if (wCount % 2 == 0)
                {
                    OffsetTrans.localPosition = left;
                }
            }
        }
    }

    /// <summary>
    /// 设置点位地面信息
    /// </summary>
    /// <param name="root"></param>
    /// <param name="dir"></param>
    /// <param name="callback"></param>
    private void SetItemToPoint(GameObject root, ObjectDirection dir, Action callback)
    {
        // Starts at forward, which is also the value for Ground; the ray direction is turned into
        // world space by this transform's rotation.
        Vector3 _dir = Vector3.forward;
        switch (dir)
        {
            case ObjectDirection.Forward:
                _dir = Vector3.forward;
                break;
            case ObjectDirection.Back:
                _dir = Vector3.back;
                break;
            case ObjectDirection.Left:
                _dir = Vector3.left;
                break;
            case ObjectDirection.Right:
                _dir = Vector3.right;
                break;
        }

        RaycastHit hit;
        // Only colliders on the "Wall" layer count, at any distance.
        if(Physics.Raycast(root.transform.position, this.transform.TransformDirection(_dir), out hit, Mathf.Infinity, LayerMask.GetMask("Wall")))
        {
            MeshFilter _mesh = hit.collider.gameObject.GetComponent<MeshFilter>();
            if (_mesh != null)
            {
                float _x = _mesh.mesh.bounds.size.x * hit.collider.transform.localScale.x;
                _x = _x / 2;

                // Half the wall's scaled height becomes the prop's y.
                float _y = _mesh.mesh.bounds.size.y * hit.collider.transform.localScale.y;
                _y = _y / 2;

                float y = 0;
                float loc = 0;

                // Each case keeps the prop 0.02 in front of the hit point and zeroes the other
                // horizontal axis: Forward z−0.02, Back z+0.02, Left x+0.02, Right x−0.02; for
                // example, a hit at z = 5 facing Forward gives z = 4.98.
                switch (dir)
                {
                    case ObjectDirection.Forward:
                        y = _y;
                        if (dir == ObjectDirection.Forward)
                        {
                            loc = hit.point.z - 0.02f;
                        }
                        else
                        {
                            loc = hit.point.z + 0.02f;
                        }

                        root.transform.position = new Vector3(0, y, loc);
                        break;

                    case ObjectDirection.Back:
                        y = _y;
                        if (dir == ObjectDirection.Forward)
                        {
                            loc = hit.point.z - 0.02f;
                        }
                        else
                        {
                            loc = hit.point.z + 0.02f;
                        }
                        root.transform.position = new Vector3(0, y, loc);
                        break;

                    case ObjectDirection.Left:
                        y = _y;
                        if (dir == ObjectDirection.Right)
                        {
                            loc = hit.point.x - 0.02f;
                        }
                        else
                        {
                            loc = hit.point.x + 0.02f;
                        }
                        root.transform.position = new Vector3(loc, y, 0);
                        break;

                    case ObjectDirection.Right:
                        y = _y;
                        if (dir == ObjectDirection.Right)
                        {
                            loc = hit.point.x - 0.02f;
                        }
                        else
                        {
                            loc = hit.point.x + 0.02f;
                        }
                        root.transform.position = new Vector3(loc, y, 0);
                        break;
                }

                // The callback, and so the snap and finish, runs only when the ray hits a wall
                // object that has a MeshFilter.
                callback?.Invoke();
            }
        }
    }
    #endregion

    /// <summary>
    /// 初始化完成
    /// </summary>
    private void FinishInit()
    {
        // Tells the panel to reposition its handle, then notifies the listeners.
        m_panel.RefreshPropHandlePos();
        FinishInitAction?.Invoke();
    }

    /// <summary>
    /// 将模型吸附到最近的格子
    /// </summary>
    private void SetPropTrans()
    {
        // Doors first jump to a fixed cell of the panel grid that faces the same way.
        if (propCom.RoomPropType == RoomPropType.Door)
        {
            PanelGridData panelData = MeshGridHandler.instance.PanelGridDatas.Find(Q => Q.Dir == ModelDirType);
            if (panelData != null)
            {
                int _index = 0;
                switch (ModelDirType)
                {
                    case ObjectDirection.Forward:
                    case ObjectDirection.Back:
                        // Integer math; with hightCount 10, widthCount 8 and hCount 4: (10−4)·8 +
                        // 2·8 + 4 = 68. The Left/Right case gives 5·8 + 2 = 42.
                        _index = (panelData.hightCount - hCount) * panelData.widthCount + hCount / 2 * panelData.widthCount + panelData.widthCount / 2;
                        break;
                    case ObjectDirection.Left:
                    case ObjectDirection.Right:
                        _index = panelData.hightCount / 2 * panelData.widthCount + hCount / 2;
                        break;
                }

                CurTransform.position = panelData.GridItems[_index].transform.position;
            }
        }

        // Middle tile index (Count−1)/2: 1 tile → 0, 6 tiles → 2, 7 tiles → 3.
        int _center = 0;
        if (GridGroup.Count > 1)
        {
            _center = (GridGroup.Count - 1) / 2;
        }

        // Searches the "Grid" layer one tile thickness below the middle tile, using BoxSize as the
        // half-extents and the tile's rotation.
        Collider[] cols = Physics.OverlapBox(GridGroup[_center].transform.position + Vector3.down * gridThick, GridGroup[_center].BoxSize, GridGroup[_center].transform.rotation, LayerMask.GetMask("Grid"));

        List<Transform> grids = new List<Transform>();
        for (int i = 0; i < cols.Length; i++)
        {
            grids.Add(cols[i].transform);
        }

        if (grids.Count > 0)
        {
            // The nearest cell is chosen by distance in the placement plane, so height differences
            // across the face do not affect the choice.
            grids.Sort((x, y) => GetDistance(x).CompareTo(GetDistance(y)));

            GroundGridItem item = grids[0].GetComponent<GroundGridItem>();
            if (item != null)
            {
                m_panel.SetPropTrans(item);
            }
        }

        // Records the pose after the snap, so ResetData returns here.
        SetInitData();
    }

    /// <summary>
    /// 获取投影后的距离
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    private float GetDistance(Transform target)
    {
        if (target == null)
        {
            // A missing transform gets a fixed distance of 10.
            return 10;
        }

        return Vector3.Distance(ProjectToPlane(target), ProjectToPlane(this.transform));
    }

    /// <summary>
    /// 投影到当前方向的平面
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    private Vector3 ProjectToPlane(Transform target)
    {
        // Works in MeshGridHandler's local space and removes the axis normal to the placement
        // plane: y for Ground, z for Forward/Back, x for Left/Right. A local point (1,2,3) on
        // Ground becomes (1,0,3) before it is converted back to world space.
        Vector3 _localPos = MeshGridHandler.instance.transform.InverseTransformPoint(target.position);
        Vector3 _normal = Vector3.zero;

        switch (ModelDirType)
        {
            case ObjectDirection.Ground:
                float _up = Vector3.Dot(_localPos, Vector3.up);
                _normal = Vector3.up * _up;
                break;
            case ObjectDirection.Forward:
            case ObjectDirection.Back:
                float _forward = Vector3.Dot(_localPos, Vector3.forward);
                _normal = Vector3.forward * _forward;
                break;
            case ObjectDirection.Left:
            case ObjectDirection.Right:
                float _left = Vector3.Dot(_localPos, Vector3.left);
                _normal = Vector3.left * _left;
                break;
        }

        _localPos -= _normal;

        return MeshGridHandler.instance.transform.TransformPoint(_localPos);
    }

    #endregion


    #region 组件给予的方法
    /// <summary>
    /// 初始化数据
    /// </summary>
    public void SetInitData()
    {
        // The model's local offset and the root's world pose are stored together so that ResetData
        // restores both.
        InitModelPos = ModelTrans.localPosition;

        InitPos = CurTransform.position;
        InitRota = CurTransform.eulerAngles;
    }

    /// <summary>
    /// 恢复初始化
    /// </summary>
    public void ResetData()
    {
        ModelTrans.localPosition = InitModelPos;

        CurTransform.position = InitPos;
        CurTransform.eulerAngles = InitRota;
    }

    /// <summary>
    /// 旋转模型
    /// </summary>
    public void SetRotation()
    {
        // Doors never rotate.
        if (propCom.RoomPropType == RoomPropType.Door)
        {
            return;
        }

        switch (ModelDirType)
        {
            case ObjectDirection.Ground:
                // Ground props turn 90° about y, and their x and z angles are reset to 0; for
                // example, y = 270 becomes 360.
                CurTransform.eulerAngles = new Vector3(0, CurTransform.eulerAngles.y + 90, 0);
                break;
            case ObjectDirection.Forward:
            case ObjectDirection.Back:
            case ObjectDirection.Left:
            case ObjectDirection.Right:
                // Wall props turn 90° about z and keep their x and y angles.
                CurTransform.eulerAngles = new Vector3(CurTransform.eulerAngles.x, CurTransform.eulerAngles.y, CurTransform.eulerAngles.z + 90);
                break;
        }
    }

    /// <summary>
    /// 开启装饰物嵌套功能
    /// </summary>
    public void ChangeOnOtherState()
    {
        // With no host set, the prop is detached to the scene root.
        if(_setOnModelTrans != null)
        {
            CurTransform.SetParent(_setOnModelTrans);
        }
        else
        {
            CurTransform.SetParent(null);
        }
    }

    /// <summary>
    /// 设置碰撞状态
    /// </summary>
    public void SetCurrModelCollider(bool isState)
    {
        // Only allowed tiles follow isState and take the edit flag; the others always have their
        // collider off.
        for (int i = 0; i < GridGroup.Count; i++)
        {
            if (GridGroup[i].isAllow)
            {
                GridGroup[i].SetCollider(isState);
                GridGroup[i].SetEdit = isState;
            }
            else
            {
                GridGroup[i].SetCollider(false);
            }
        }
    }

    /// <summary>
    /// 可选对象的显示状态
    /// </summary>
    /// <param name="state"></param>
    public void ChangeRenderState(bool state)
    {
        for (int i = 0; i < GridGroup.Count; i++)
        {
            // Tiles that are not allowed keep their current renderer state.
            if (GridGroup[i].isAllow)
            {
                GridGroup[i].GetComponent<MeshRenderer>().enabled = state;
            }
        }
    }

    /// <summary>
    /// 设置编辑状态
    /// </summary>
    /// <param name="state"></param>
    public void ChangeEditState(bool state)
    {
        // The bottom collider is the inverse of edit mode: off while editing, on otherwise.
        var col = BottomMesh.GetComponent<Collider>();
        if(col != null)
        {
            col.enabled = !state;
        }

        // While editing, every tile is shown; outside edit mode, only allowed tiles stay visible.
        if (state)
        {
            for (int i = 0; i < GridGroup.Count; i++)
            {
                GridGroup[i].SetEdit = true;
                GridGroup[i].ShowEditState();

                GridGroup[i].SetMeshRendState(true);
            }
        }
        else
        {
            for (int i = 0; i < GridGroup.Count; i++)
            {
                GridGroup[i].SetEdit = false;

                if (GridGroup[i].isAllow)
                {
                    GridGroup[i].SetMeshRendState(true);
                }
                else
                {
                    GridGroup[i].SetMeshRendState(false);
                }
            }
        }               
    }

    /// <summary>
    /// 禁用某一格
    /// </summary>
    /// <param name="index"></param>
    public void ProhibitGrids(int index,bool isAdd)
    {
        // Adds an index only when it is absent and removes it only when present, so the list holds
        // each index at most once.
        int _index = ProhibitGridLists.FindIndex(Q => Q == index);
        if (isAdd)
        {
            if (_index < 0)
            {
                ProhibitGridLists.Add(index);
            }
        }
        else
        {
            if(_index >= 0)
            {
                ProhibitGridLists.Remove(index);
            }
        }
    }

    #endregion

    /// <summary>
    /// Wall grid items hidden by RemoveDoorCheckGrids; the next call or OnClickDoor shows them
    /// again.
    /// </summary>
    [HideInInspector]
    public List<GroundGridItem> unCheckWallGrids = new List<GroundGridItem>();

    /// <summary>
    /// 移除门矩阵
    /// </summary>
    public void RemoveDoorCheckGrids()
    {
        // Runs only for doors with a side. It first restores and clears the items hidden last
        // time, then hides the wall cells covered by the door.
        if(propCom.RoomPropType == RoomPropType.Door && propCom.Side != null)
        {        
            for(int i = 0; i < unCheckWallGrids.Count; i++)
            {
                unCheckWallGrids[i].gameObject.SetActive(true);
            }

            unCheckWallGrids.Clear();

            MeshFilter _mesh = propCom.Side.GetComponent<MeshFilter>();

            Vector3 _localScale = propCom.Side.localScale;

            boxPos = propCom.Side.position;
            // Full box size: the side's scaled width and height minus 0.05, with its depth
            // doubled; it is halved below because OverlapBox takes half-extents.
            boxSize = new Vector3(_mesh.mesh.bounds.size.x * _localScale.x - 0.05f, _mesh.mesh.bounds.size.y * _localScale.y - 0.05f, _mesh.mesh.bounds.size.z * _localScale.z * 2);

            Collider[] cols = Physics.OverlapBox(boxPos, boxSize / 2, propCom.Side.rotation, LayerMask.GetMask("Grid"));
            for(int i = 0; i < cols.Length; i++)
            {
                GroundGridItem gridItem = cols[i].GetComponent<GroundGridItem>();
                // Ground cells are never hidden.
                if(gridItem != null && gridItem.GroundDirType != ObjectDirection.Ground)
                {
                    unCheckWallGrids.Add(gridItem);

                    cols[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// 打开所有门矩阵
    /// </summary>
    public void OnClickDoor()
    {
        // Shows the hidden items again but keeps the list; the next RemoveDoorCheckGrids shows
        // them once more and then clears it.
        for(int i = 0; i < unCheckWallGrids.Count; i++)
        {
            unCheckWallGrids[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shared by the door checks and drawn by OnDrawGizmos.
    /// </summary>
    Vector3 boxPos;
    Vector3 boxSize;

    Vector3 sideSize;

    /// <summary>
    /// 是否区域内含有相交的物品
    /// </summary>
    /// <returns></returns>
    public bool GetUnCheckAndProp()
    {
        // Doors only; all other types return false.
        bool isSide = false;
        if(propCom.RoomPropType == RoomPropType.Door)
        {
            MeshFilter _mesh = propCom.Side.GetComponent<MeshFilter>();

            Vector3 _localScale = propCom.Side.localScale;

            // The box is nudged 0.05 along world forward and made 12.5 times the side's depth, so
            // it reaches into the space in front of the door.
            boxPos = propCom.Side.position + Vector3.forward * 0.05f;
            sideSize = new Vector3(_mesh.mesh.bounds.size.x * _localScale.x - 0.05f, _mesh.mesh.bounds.size.y * _localScale.y - 0.05f, _mesh.mesh.bounds.size.z * _localScale.z * 12.5f);

            Collider[] cols = Physics.OverlapBox(boxPos, sideSize / 2, propCom.Side.rotation, LayerMask.GetMask("Check"));
            // Any collider on the "Check" layer inside the box counts as an overlap.
            if (cols.Length != 0)
            {
                isSide = true;
            }
        }

        return isSide;
    }

    private void OnDrawGizmos()
    {
        // Draws the box as a red wireframe in the editor, using sideSize from the last
        // GetUnCheckAndProp call.
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(boxPos, sideSize);
    }
}
