/*
 * Records one ground grid cell's index, top flag and direction. For top cells, Init also finds the
 * nearest ModelController on the cell or its parents and stores it in ModelCtrl, which stays unset
 * when none exists.
 */
using System;
using UnityEngine;

public class GroundGridItem : MonoBehaviour
{
    public int Index;
    public bool isTop;
    public ModelController ModelCtrl;
    public ObjectDirection GroundDirType;

    public void Init(int index, bool istop, ObjectDirection dir)
    {
        Index = index;
        isTop = istop;

        GroundDirType = dir;

        if (isTop)
        {
            GetRootController(transform.root, transform, (ModelController ctrl) =>
            {
                ModelCtrl = ctrl;
            });
        }
    }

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
}
