/*
 * Drives the floating button group for the prop being edited: confirm, cancel, rotate and collect
 * each forward to UIPanelCtrl. Dragging moves the group with the pointer and reports it to the
 * panel. The icons reflect the current ModelController's rotate flag, create state and placement
 * validity. InitEvent must run before the buttons respond.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class PropEditHandle : MonoBehaviour,IPointerDownHandler,IDragHandler
{
    public RectTransform BtnGroup;

    public Button SureBtn;
    public Button CancelBtn;
    public Button RotaBtn;
    public Button collectBtn;

    public Sprite SureSprite;
    public Sprite RotaSprite;
    public Sprite UnAllowSprite;

    /// <summary>
    /// Length in seconds of the grow animation played when the group opens.
    /// </summary>
    float m_Time = 0.3f;

    private UIPanelCtrl m_panel;

    public void InitEvent(UIPanelCtrl panel)
    {
        m_panel = panel;

        SureBtn.onClick.AddListener(() =>
        {
            m_panel.SureEvent(null);
        });

        CancelBtn.onClick.AddListener(() =>
        {
            m_panel.CancelEvent();
        });

        RotaBtn.onClick.AddListener(() =>
        {
            m_panel.RotaModleEvent();
        });

        collectBtn.onClick.AddListener(() =>
        {
            m_panel.CollectModleEvent();
        });

        // The group starts hidden.
        ChangeGroupState(false);
    }


    public void ChangeGroupState(bool state)
    {
        BtnGroup.gameObject.SetActive(state);

        if (state)
        {
            // Each time the group opens, it grows from zero to 400×400.
            DOTween.To(() => Vector2.zero, x => BtnGroup.sizeDelta = x, Vector2.one * 400, m_Time);
        }
    }

    /// <summary>
    /// 更改按钮位置
    /// </summary>
    /// <param name="pos"></param>
    public void RefreshGroupPos(Vector3 pos,ModelController ctrl)
    {
        BtnGroup.position = pos;

        // Shows the rotate icon if the prop may rotate, otherwise the disallowed icon.
        RotaBtn.GetComponent<Image>().sprite = ctrl.propCom.isRota == true ? RotaSprite : UnAllowSprite;

        // A newly created prop has no collect button, so the rotate button moves to x = 0;
        // otherwise it sits at x = 85.
        if (ctrl.isCreateState)
        {
            collectBtn.gameObject.SetActive(false);
            RotaBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -20);
        }
        else
        {
            collectBtn.gameObject.SetActive(true);
            RotaBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(85, -20);
        }
    }

    /// <summary>
    /// 刷新确定按钮状态
    /// </summary>
    /// <param name="ctrl"></param>
    public void RefreshSureState(ModelController ctrl)
    {
        // Placement is allowed only with no blocked tiles and, for doors, no overlap in front of
        // the door.
        bool _isAllow = ctrl.ProhibitGridLists.Count > 0 || ctrl.GetUnCheckAndProp() ? false : true;

        SureBtn.GetComponent<Image>().sprite = _isAllow == true ? SureSprite : UnAllowSprite;
    }

    Vector3 _offset;
    private bool isDrag = false;

    public void OnDrag(PointerEventData eventData)
    {
        if (Input.GetMouseButton(0))
        {
            // Keeps the grab point: the pointer offset captured in OnPointerDown is added back,
            // and the panel follows the group. This only happens while the left button is held.
            BtnGroup.position = _offset + Input.mousePosition;           
            m_panel.DragPropEvent(BtnGroup);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _offset = BtnGroup.position - Input.mousePosition;      
    }
}
