/*
 * Runs a room-decoration editor. It spawns props from resource entries under one grouping object,
 * lets the user select one by clicking it, drag it across grid cells, rotate it, confirm its
 * placement, cancel changes or return it to the resource panel. At most one ModelController is
 * held in ctrl at a time. OnClickProp ignores a different model while one is held, so SureEvent or
 * CollectModleEvent must clear the selection first. Update sends each left click that is not over
 * UI to one of two actions: toggling grid cells in edit mode, or selecting a model. The
 * MeshGridHandler singleton is shared by every step.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using System.Linq;
using UnityEngine.EventSystems;

public class UIPanelCtrl : MonoBehaviour
{
    public GameObject CreatePanel;
    public Button EditBtn;
    public Text ShowNameText;
    public GameObject EditPanel;
    public Button SaveBtn;
    public GameObject Ground;
    public Material GridMaterial;
    public PropEditHandle PropEditHandle;
    public UIResView uiResPanel;

    /// <summary>
    /// Parent of every prop root that LoadModel creates. It is made in Start, so LoadModel relies
    /// on Start having run.
    /// </summary>
    private GameObject _privateRoomProp;//对模型进行分组

    /// <summary>
    /// Gates both LoadModel and click selection in Update. ChangeEditBtnState clears it only after
    /// the current selection has been confirmed.
    /// </summary>
    public bool isStartEdit = true; //开始编辑
    /// <summary>
    /// Props spawned by LoadModel that carry a ScenePropComponet. CollectModleEvent removes one;
    /// ClearAllModel empties the list.
    /// </summary>
    public List<ModelController> modelControllers = new List<ModelController>();
    /// <summary>
    /// True between EditEvent and SaveEvent. While it is set, clicks toggle grid cells instead of
    /// selecting models, and DragPropEvent does nothing.
    /// </summary>
    private bool isEdit; //创建 状态
    /// <summary>
    /// Last grid cell the drag snapped to, so repeated hits on the same cell are skipped. It is
    /// cleared on selection change and on cancel so the next drag re-snaps, even onto the same
    /// cell.
    /// </summary>
    private GroundGridItem groundGridItem;
    [HideInInspector]
    public ModelController ctrl;

    private void Awake()
    {
        // Runs in Awake so the grid handler is ready before this component's Start and before any
        // clicks.
        SingletonMonoBehaviour<MeshGridHandler>.instance.Init();
    }

    // Use this for initialization
    void Start()
    {
        if (_privateRoomProp == null)
        {
            _privateRoomProp = new GameObject("PrivateRoomProp");
        }

        EditBtn.onClick.AddListener(delegate
        {
            EditEvent();
        });
        SaveBtn.onClick.AddListener(delegate
        {
            SaveEvent();
        });

        PropEditHandle.InitEvent(this);

        uiResPanel.InitEvent(this);
    }

    //退出修改清除所有模型
    public void ClearAllModel()
    {
        // Destroy takes effect at the end of the frame, so the controller can still be passed to
        // RemoveTopGrids on the next line.
        for (int i = 0; i < modelControllers.Count; i++)
        {
            Destroy(modelControllers[i].gameObject);
            SingletonMonoBehaviour<MeshGridHandler>.instance.RemoveTopGrids(modelControllers[i]);
        }
        modelControllers.Clear();
    }
    //编辑按钮事件
    void EditEvent()
    {
        // Enters cell-editing mode for the selected model. Every other model and all grids are
        // hidden, and the selected model is shown alone with its collider on.
        if (ctrl != null)
        {
            isEdit = true;
            CreatePanel.gameObject.SetActive(false);
            EditPanel.gameObject.SetActive(true);
            SingletonMonoBehaviour<MeshGridHandler>.instance.HideAllGrids();
            for (int i = 0; i < modelControllers.Count; i++)
            {
                modelControllers[i].gameObject.SetActive(false);
            }
            // The loop above also hid the selected model, so it is switched back on here.
            ctrl.gameObject.SetActive(true);
            ctrl.ChangeEditState(isEdit);
            ctrl.SetCurrModelCollider(true);
            if (PropEditHandle != null)
            {
                PropEditHandle.ChangeGroupState(false);
            }
        }
    }
    //保存按钮事件
    void SaveEvent()
    {
        if (ctrl != null)
        {
            // Leaves cell-editing mode. All models are shown again and the selection is re-applied
            // through OnClickProp.
            isEdit = false;
            CreatePanel.gameObject.SetActive(true);
            EditPanel.gameObject.SetActive(false);
            ctrl.ChangeEditState(isEdit);
            for (int i = 0; i < modelControllers.Count; i++)
            {
                modelControllers[i].gameObject.SetActive(true);
            }
            // Because ctrl already equals the argument, OnClickProp passes its guard and skips
            // ResetData. It only refreshes the grid render, the selected look and the handle.
            OnClickProp(ctrl);
        }
    }
    //取消按钮事件
    public void CancelEvent()
    {
        if (ctrl != null)
        {
            //判断从资源栏捡起来的重置
            if (ctrl.isCreateState)
            {
                CollectModleEvent();
            }
            else
            {
                ctrl.ResetData();
                groundGridItem = null;
                RefreshPropHandlePos();
            }
        }
    }
    //旋转模型
    public void RotaModleEvent()
    {
        // Rotation happens only when the prop allows it; the handle is then moved to the new
        // screen position.
        if (ctrl != null && ctrl.propCom!=null && ctrl.propCom.isRota)
        {
            ctrl.SetRotation();
            RefreshPropHandlePos();
        }
    }
    //回收模型
    public void CollectModleEvent()
    {
        if (ctrl != null &&  ctrl.propCom != null)
        {
            if (ctrl.propCom.Top != null)
            {
                SingletonMonoBehaviour<MeshGridHandler>.instance.RemoveTopGrids(ctrl);
            }
            // The model is removed from the list before it is destroyed. Setting ctrl to null
            // afterwards lets the next click or load select again.
            modelControllers.Remove(ctrl);
            uiResPanel.SetCollectModel(ctrl.ResData);
            Destroy(ctrl.gameObject);
            ctrl = null;
            ShowNameText.text = "";
            if (PropEditHandle != null)
            {
                PropEditHandle.ChangeGroupState(false);
            }
            uiResPanel.SetUIState(true);
            SingletonMonoBehaviour<MeshGridHandler>.instance.HideAllGrids();
        }
    }
    //确认按钮事件

    public void SureEvent(System.Action callback=null)
    {
        // With no selection the callback runs at once. If placement is rejected (prohibited cells
        // remain, or GetUnCheckAndProp is true), nothing changes and the callback is not invoked.
        if (ctrl == null)
        {
            callback?.Invoke();
            return;
        }
        if (ctrl.ProhibitGridLists.Count <= 0 && !ctrl.GetUnCheckAndProp())
        {
            //创建到可放物体上
            if (ctrl.propCom.canSetOnOther)
            {
                ctrl.ChangeOnOtherState();
            }
            // ChangeCtrlState must run before ctrl is set to null, since it does nothing without a
            // selection.
            ctrl.isCreateState = false;
            ctrl.SetInitData();
            ctrl.RemoveDoorCheckGrids();
            ChangeCtrlState(false);
            if (PropEditHandle != null)
            {
                PropEditHandle.ChangeGroupState(false);
            }
            ShowNameText.text = "";
            ctrl = null;

            SingletonMonoBehaviour<MeshGridHandler>.instance.HideAllGrids();
            uiResPanel.SetUIState(true);
            callback?.Invoke();
        }
       
    }
    //加载模型
    public void LoadModel(ResDataEnum type,DIYModelData data)
    {
            // Loading is ignored while a model is selected or editing is off. If the model has no
            // ScenePropComponet, the created objects stay under the group root but are not added
            // to modelControllers.
            if (isStartEdit && ctrl == null)
            {
                if (data.Model != null)
                {
                    // Builds the hierarchy root (named after the type) / offset / model copy. The
                    // offset node is passed to the controller's InitEvent.
                    GameObject root = new GameObject(type.ToString());
                    root.SetActive(true);
                    root.transform.SetParent(_privateRoomProp.transform);
                    //设置偏移功能
                    GameObject offsetObj = new GameObject("offset");
                    offsetObj.SetActive(true);
                    offsetObj.transform.SetParent(root.transform);
                    //实际模型
                    GameObject model = Instantiate(data.Model);
                    model.transform.SetParent(offsetObj.transform);
                    model.transform.localPosition = Vector3.zero;
                model.transform.localEulerAngles = Vector3.zero;

                    ScenePropComponet component = model.GetComponent<ScenePropComponet>();
                    // This local shadows the ctrl field, so a newly loaded model is tracked but
                    // not selected.
                    ModelController ctrl = root.AddComponent<ModelController>();
                    if (component != null)
                    {
                        (Vector3, ObjectDirection) euler = (Vector3.zero, ObjectDirection.Ground);
                        // Wall props, stickers and doors are turned toward the camera; every other
                        // type keeps zero rotation and Ground direction.
                        if (component.RoomPropType == RoomPropType.WallProp || component.RoomPropType == RoomPropType.WallSticker || component.RoomPropType == RoomPropType.Door)
                        {
                            euler = GetEulerAngles();
                        }
                        ctrl.InitEvent(this, offsetObj.transform, model, component, euler, GridMaterial, data);
                        ctrl.FinishInitAction = () =>
                        {
                        };
                        modelControllers.Add(ctrl);
                    }
                }
            }
    }
    //通过摄像机角度确定模型角度
    (Vector3, ObjectDirection) GetEulerAngles()
    {
        (Vector3, ObjectDirection) euler = (Vector3.zero, ObjectDirection.Ground);

        // Rotation that looks back toward the camera. Its yaw is floored and snapped to a multiple
        // of 90. Traces: 50 gives 90 (Left), 100 gives 90, 150 gives 180 (Forward), 320 gives 0
        // (Back).
        Quaternion rot = Quaternion.identity;
        rot.SetLookRotation(-Camera.main.transform.forward, Camera.main.transform.up);
        int euzY = Mathf.FloorToInt(rot.eulerAngles.y);
        euzY = GetEulerAnglesY(euzY, 0, 45, true);
        // Ranges exclude their lower bound, so a value already snapped to a range's upper bound is
        // left unchanged by the next call.
        euzY = GetEulerAnglesY(euzY, 45, 90, false);
        euzY = GetEulerAnglesY(euzY, 90, 135, true);
        euzY = GetEulerAnglesY(euzY, 135, 180, false);
        euzY = GetEulerAnglesY(euzY, 180, 225, true);
        euzY = GetEulerAnglesY(euzY, 225, 270, false);
        euzY = GetEulerAnglesY(euzY, 270, 315, true);
        if (euzY > 315)//接近与360时
        {
            euzY = 0;
        }

        euler.Item1 = new Vector3(0, euzY, 0);
        // After snapping, the yaw is always 0, 90, 180 or 270, so the switch always picks the
        // direction.
        euler.Item2 = ObjectDirection.Forward;
        switch (euzY)
        {
            case 0:
                euler.Item2 = ObjectDirection.Back;
                break;
            case 90:
                euler.Item2 = ObjectDirection.Left;
                break;
            case 180:
                euler.Item2 = ObjectDirection.Forward;
                break;
            case 270:
                euler.Item2 = ObjectDirection.Right;
                break;
        }
        return euler;
    }
    /// <summary>
    /// Snaps a value in (min, max] to min when isMin is true, otherwise to max. Values outside the
    /// range are returned unchanged; for example, 45 with range 45..90 stays 45.
    /// </summary>
    int GetEulerAnglesY(int value, int min, int max, bool isMin)
    {
        if (value > min && value <= max)
        {
            if (isMin)
            {
                value = min;
            }
            else
            {
                value = max;
            }
        }

        return value;
    }
    //创建 状态
    public void ChangeEditBtnState(bool state)
    {
        // Turning editing on is immediate. Turning it off waits for SureEvent, so a selection
        // whose placement is rejected keeps editing on.
        if (state)
        {
            isStartEdit = true;
        }
        else
        {
            SureEvent(()=> {
                isStartEdit = false;
            });
        }
    }

    //切换透明状态
    void ChangeCtrlState(bool state)
    {
        // True gives the selected look with the collider off; false restores the normal look with
        // the collider on.
        if (ctrl != null)
        {
            ctrl.ChangeRenderState(state);
            ctrl.SetCurrModelCollider(!state);
        }
    }
    //刷新组件操作位置
    public void RefreshPropHandlePos()
    {
        if (ctrl != null)
        {
            // The edit handle is placed at the model's screen point, so it must be refreshed after
            // every move or rotation.
            Vector3 screenPos = Camera.main.WorldToScreenPoint(ctrl.CurTransform.position);
            PropEditHandle.RefreshGroupPos(screenPos, ctrl);
        }
    }
   

    // Update is called once per frame
    void Update()
    {
        //检测网格
        if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (isEdit)
            {
                //点击改变格子状态
                if (Physics.Raycast(ray, out RaycastHit hit, 1000f, 1 << LayerMask.NameToLayer("Check")))
                {
                    GridController gridCtrl = hit.collider.transform.GetComponent<GridController>();
                    if (gridCtrl != null)
                    {
                        gridCtrl.ChangeAllowState();
                        Debug.Log("添加不检测的下标：" + gridCtrl.index);
                    }
                }
            }
            else if (isStartEdit)
            {
                
                //点击选中模型
                if (Physics.Raycast(ray, out RaycastHit hit, 100f))
                {
                    Transform root = hit.collider.transform;
                    GetRootController(root.root, root, (c) =>
                    {
                        OnClickProp(c);
                        uiResPanel.SetUIState(false);
                    });
                }
            }
        }
        //刷新操作按钮状态
        if (ctrl != null && PropEditHandle != null)
        {
            // Runs every frame so the confirm button reflects the current placement validity.
            PropEditHandle.RefreshSureState(ctrl);
        }
    }

    public void OnClickProp(DIYModelData data)
    {
        // Both Id and Type must match, because Id values differ per resource type; the first match
        // wins.
        ModelController c = modelControllers.Find(F => F.ResData.Id == data.Id && F.ResData.Type == data.Type);
        if (c != null)
        {
            OnClickProp(c);
            uiResPanel.SetUIState(false);
        }
    }

    //点击模型
    public void OnClickProp(ModelController c)
    {
        //若选中的是在地图上的提示其他模型是创建状态
        if (ctrl != c && ctrl != null)
        {
            // Another model is still selected, so the click is ignored until that model is
            // confirmed or collected.
            return;
        }
        //若以前无选中控制器则初始化数据
        if (ctrl == null && c != null)
        {
            // Only a fresh selection resets the controller; reselecting the same model keeps its
            // state.
            c.ResetData();
        }

        ctrl = c;
        // The last drag cell belonged to the previous selection.
        groundGridItem = null;
        SingletonMonoBehaviour<MeshGridHandler>.instance.SetModelCtrl = ctrl;
        SingletonMonoBehaviour<MeshGridHandler>.instance.ChangeGroundGridRender();

        // Doors get extra handling, and the grid cells above doors are hidden.
        if (ctrl.propCom.RoomPropType == RoomPropType.Door)
        {
            ctrl.OnClickDoor();
            SingletonMonoBehaviour<MeshGridHandler>.instance.HideTopOfDoorGrids();
        }

        ChangeCtrlState(true);
        ShowNameText.text = ctrl.name;
        if (PropEditHandle != null)
        {
            PropEditHandle.ChangeGroupState(true);
            RefreshPropHandlePos();
        }
    }

    public void DragPropEvent(Transform trans)
    {
        // The handle transform's position is used as a screen point. A miss, or a cell whose
        // facing differs from the model's, snaps the handle back to the model. A hit on the same
        // cell does nothing.
        if (!isEdit && ctrl != null)
        {
            if (Physics.Raycast(Camera.main.ScreenPointToRay(trans.position), out RaycastHit hit, 1000f, 1 << LayerMask.NameToLayer("Grid")))
            {
                GroundGridItem grid = hit.collider.transform.GetComponent<GroundGridItem>();
                if (grid != null && groundGridItem!= grid)
                {
                    if (grid.GroundDirType != ctrl.ModelDirType)
                    {
                        RefreshPropHandlePos();
                        return;
                    }
                    groundGridItem = grid;
                    SetPropTrans(groundGridItem);
                    return;
                }
                
            }
            else
            {
                RefreshPropHandlePos();
            }
            
        }
    }
    //设置拖拽放置的方向
    public void SetPropTrans(GroundGridItem groundItem)
    {
        // Wall-facing cells shift the point by twice the grid thickness along the wall's normal
        // axis; the sign depends on the facing.
        float thick = SingletonMonoBehaviour<MeshGridHandler>.instance.GridThick * 2;
        Vector3 pos = Vector3.zero;
        Vector3 dragPos = groundItem.transform.position;
        switch (groundItem.GroundDirType)
        {
            case ObjectDirection.Ground:
                float height = 0;
                // The prop stacks on another model only if the cell is the top of that model and
                // the prop is stackable and is neither a wall prop nor a carpet. Its height then
                // becomes that model's height; otherwise the height is 0.
                if (groundItem.isTop && ctrl.propCom.RoomPropType != RoomPropType.WallProp && ctrl.propCom.canSetOnOther && ctrl.propCom.RoomPropType != RoomPropType.Carpet)
                {
                    ctrl.SetOnModel = groundItem.ModelCtrl.transform;
                    height = groundItem.ModelCtrl.ModleHeight;
                }
                else
                {
                    ctrl.SetOnModel = null;
                }
                dragPos = new Vector3(dragPos.x, height, dragPos.z);
                // The handler turns the adjusted cell point and current rotation into the final
                // position.
                pos = SingletonMonoBehaviour<MeshGridHandler>.instance.SetModelMoveBoundary(ObjectDirection.Ground, dragPos, ctrl.CurTransform.eulerAngles);
                break;
            case ObjectDirection.Forward:
                dragPos = new Vector3(dragPos.x, dragPos.y, dragPos.z - thick);
                pos = SingletonMonoBehaviour<MeshGridHandler>.instance.SetModelMoveBoundary(ObjectDirection.Forward, dragPos, ctrl.CurTransform.eulerAngles);
                break;
            case ObjectDirection.Back:
                dragPos = new Vector3(dragPos.x, dragPos.y, dragPos.z + thick);
                pos = SingletonMonoBehaviour<MeshGridHandler>.instance.SetModelMoveBoundary(ObjectDirection.Back, dragPos, ctrl.CurTransform.eulerAngles);
                break;
            case ObjectDirection.Left:
                dragPos = new Vector3(dragPos.x + thick, dragPos.y, dragPos.z);
                pos = SingletonMonoBehaviour<MeshGridHandler>.instance.SetModelMoveBoundary(ObjectDirection.Left, dragPos, ctrl.CurTransform.eulerAngles);
                break;
            case ObjectDirection.Right:
                dragPos = new Vector3(dragPos.x - thick, dragPos.y, dragPos.z);
                pos = SingletonMonoBehaviour<MeshGridHandler>.instance.SetModelMoveBoundary(ObjectDirection.Right, dragPos, ctrl.CurTransform.eulerAngles);
                break;
        }
       
        // For a facing not listed above, pos stays zero and the model moves to the world origin.
        ctrl.CurTransform.position = pos;
    }
    /// <summary>
    /// Recurses from the hit transform up through its parents until a ModelController is found,
    /// then invokes the callback. Reaching the root without a match returns without calling it.
    /// </summary>
    void GetRootController(Transform root, Transform other, Action<ModelController> callback)
    {
        ModelController controller = other.GetComponent<ModelController>();
        if (controller == null)
        {
            if (other == root)
            {
                return;
            }

            GetRootController(root, other.parent, callback);
        }
        else
        {
            callback?.Invoke(controller);
            return;
        }
    }
}


/// <summary>
/// One resource-panel entry, marked serializable so Unity can store and show it.
/// </summary>
[System.Serializable]
public class DIYModelData
{
    public int Id;       //id  根据类型不同而不同
    public string FileName;     //文件名
    public ResDataEnum Type;    //0装修 1服装 2 剪辑 3 渲染
    public Texture2D Icon;      //icon
    public GameObject Model;    //模型
    
    /// <summary>
    /// Shallow copy: Icon and Model still refer to the same assets as the source.
    /// </summary>
    public object Clone()
    {
        return MemberwiseClone();
    }
}
