/*
 * Shows one placement cell of a prop as allowed (green) or prohibited (red) and reports prohibited
 * cells, by index, to the owning ModelController. InitEvent must run first, because it caches the
 * transform, renderer and collider and sizes the test box. Outside edit mode, Update calls
 * CheckCollider every frame. A cell needs a "Grid" collider under it and must not overlap other
 * props on the "Check" layer. A carpet or wall sticker conflicts only with another of its own
 * type. Any other prop may rest on a single carpet or wall sticker. In edit mode the manual
 * isAllow flag sets the colour.
 */
using System;
using UnityEngine;

public class GridController : MonoBehaviour
{
    /// <summary>
    /// Cell number passed to ModelController.ProhibitGrids.
    /// </summary>
    public int index;
    [HideInInspector]
    public bool isAllow = true;
    [HideInInspector]
    public Vector3 BoxSize;
    /// <summary>
    /// True while no prop overlap was found; while it is false, the grid-support test is skipped
    /// until the overlap clears.
    /// </summary>
    private bool isRemoveAll = true;

    private Vector3 centerPos;

    private Transform mtransform;
    private MeshRenderer meshRend;
    private Collider colliderCtrl;

    //放置道具
    private ModelController m_modelCtrl;

    private bool isEdit;
    public bool SetEdit { set{ isEdit = value; } }

    public void InitEvent(int id, ModelController modelCtrl, ObjectDirection dir)
    {
        index = id;
        m_modelCtrl = modelCtrl;

        mtransform = transform;
        meshRend = GetComponent<MeshRenderer>();
        colliderCtrl = GetComponent<Collider>();

        float size = SingletonMonoBehaviour<MeshGridHandler>.instance.GridSize;
        // Example: a GridSize of 0.5 gives (0.45, 0.05, 0.45) and half extents of (0.225, 0.025,
        // 0.225). The 0.05 margin keeps touching neighbours from counting as overlaps.
        Vector3 sizeVector3 = new Vector3(size - 0.05f, 0.05f, size - 0.05f);
        BoxSize = sizeVector3 / 2;
    }

    private void CheckCollider()
    {
        // The support test is made GridThick below the cell.
        centerPos = mtransform.position + Vector3.down * SingletonMonoBehaviour<MeshGridHandler>.instance.GridThick;
        if (isRemoveAll)
        {
            Collider[] cols = Physics.OverlapBox(centerPos, BoxSize, mtransform.rotation, LayerMask.GetMask("Grid"));
            if (cols.Length == 0)
            {
                OnProhibit();
            }
            else
            {
                OnAllow();
            }
        }

        // The prop test is made at the cell's own position.
        Collider[] propCheck = Physics.OverlapBox(mtransform.position, BoxSize, mtransform.rotation, LayerMask.GetMask("Check"));
        if (propCheck.Length == 0)
        {
            // When the overlap clears, the cell turns allowed and the support test runs again from
            // the next frame.
            if (!isRemoveAll)
            {
                OnAllow();
                isRemoveAll = true;
            }
        }
        else
        {
            isRemoveAll = false;
            if ((m_modelCtrl.propCom.RoomPropType == RoomPropType.Carpet) || (m_modelCtrl.propCom.RoomPropType == RoomPropType.WallSticker))
            {
                for (int i = 0; i < propCheck.Length; i++)
                {
                    // GetRootController finds the ModelController that owns each hit collider;
                    // colliders of this cell's own prop are skipped by comparing ResData.Id.
                    GetRootController(propCheck[i].transform.root, propCheck[i].transform, (ModelController ctrl) =>
                    {
                        if (ctrl != null && m_modelCtrl.ResData.Id != ctrl.ResData.Id)
                        {
                            // isCarpet first means "this prop is a carpet", then "this prop is a
                            // wall sticker"; isCheckCarpet tells whether the other prop has that
                            // same type.
                            bool isCarpet = m_modelCtrl.propCom.RoomPropType == RoomPropType.Carpet;
                            bool isCheckCarpet = false;
                            if (isCarpet)
                            {
                                isCheckCarpet = ctrl.propCom.RoomPropType == RoomPropType.Carpet;
                            }
                            else
                            {
                                isCarpet = m_modelCtrl.propCom.RoomPropType == RoomPropType.WallSticker;
                                if (isCarpet)
                                {
                                    isCheckCarpet = ctrl.propCom.RoomPropType == RoomPropType.WallSticker;
                                }
                            }
                            if (isCarpet && isCheckCarpet)
                            {
                                OnProhibit();
                            }
                            else
                            {
                                OnAllow();
                            }
                        }
                    });
                }
            }
            else
            {
                for (int i = 0; i < propCheck.Length; i++)
                {
                    GetRootController(propCheck[i].transform.root, propCheck[i].transform, (ModelController ctrl) =>
                    {
                        if (ctrl != null && m_modelCtrl.ResData.Id != ctrl.ResData.Id)
                        {
                            // The count covers every collider that was hit, not every prop.
                            if (propCheck.Length <= 1)
                            {
                                if (ctrl.propCom.RoomPropType == RoomPropType.Carpet || ctrl.propCom.RoomPropType == RoomPropType.WallSticker)
                                {
                                    OnAllow();
                                }
                                else
                                {
                                    OnProhibit();
                                }
                            }
                            else
                            {
                                OnProhibit();
                            }
                            
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// 切换允许状态
    /// </summary>
    public void ChangeAllowState()
    {
        // Flips the cell's own allow flag; a cell with isAllow false always reports prohibited
        // through ShowEditState, and an exempt cell leaves the model's prohibited list.
        isAllow = !isAllow;
        if (!isAllow)
        {
            m_modelCtrl.ProhibitGrids(index, false);
        }
        ShowEditState();
    }

    /// <summary>
    /// 按编辑状态显示
    /// </summary>
    public void ShowEditState()
    {
        if (isAllow)
        {
            OnAllow();
        }
        else
        {
            OnProhibit();
        }
    }

    public void SetMeshRendState(bool isState)
    {
        meshRend.enabled = isState;
    }

    public void SetCollider(bool isState)
    {
        colliderCtrl.enabled = isState;
    }

    private void OnAllow()
    {
        // ProhibitGrids is reported only outside edit mode and only for cells with isAllow set;
        // the colour changes either way.
        if (!isEdit)
        {
            if (isAllow)
            {
                m_modelCtrl.ProhibitGrids(index, false);
            }
        }
        meshRend.material.SetColor("_Color", new Color(0, 1, 0, 0.3f));
    }

    private void OnProhibit()
    {
        if (!isEdit)
        {
            if (isAllow)
            {
                m_modelCtrl.ProhibitGrids(index, true);
            }
        }
        meshRend.material.SetColor("_Color", new Color(1, 0, 0, 0.3f));
    }

    void Update()
    {
        if (!isEdit)
        {
            CheckCollider();
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
    }

    #region 其他方法

    /// <summary>
    /// Climbs from other up through its parents until a ModelController is found, then passes it to
    /// callback. If none is found up to root, it returns without calling back.
    /// </summary>
    void GetRootController(Transform root, Transform other, Action<ModelController> callback)
    {
        ModelController ctrl = other.GetComponent<ModelController>();
        if (ctrl == null)
        {
            if (other == root)
            {
                return;
            }
            GetRootController(root, other.parent, callback);
        }
        else
        {
            callback?.Invoke(ctrl);
        }
    }

    #endregion
}
