/*
 * One entry in the resource list: it shows a resource's name and icon and passes itself to OnClick
 * when its button is pressed. It tracks a use count, shown as "×n", and a selection tag. In
 * template mode, entries other than the default-type name show their count.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ResItem : MonoBehaviour
{  
    public RawImage Icon;
    public Text ShowName;

    public Text CountText;

    public GameObject Tag;
    public GameObject CountTag;

    public int UseCount;

    public bool isUse;
    public bool isTemplate;

    public ResDataEnum Type;
    public DIYModelData ResData;

    public Action<ResItem> OnClick;

    public void InitEvent(DIYModelData resData)
    {
        ResData = resData;
        Type = resData.Type;

        ShowName.text = resData.FileName;
        if (resData.Icon != null)
        {
            Icon.texture = resData.Icon;
        } 

        Tag.SetActive(false);
        CountTag.SetActive(false);
        gameObject.GetComponent<Button>().onClick.AddListener(()=>
        {
            OnClick?.Invoke(this);
        });
    }

    public void SetTemplateEvent()
    {
        // Doors, floors, walls and the default-type entry start with a count of 1; every other
        // entry starts with 5.
        if (Type == ResDataEnum.Door || Type == ResDataEnum.Floor || Type == ResDataEnum.Wall)
        {
            UseCount = 1;
        }       
        else
        {
            if (ShowName.text == "默认类型")
            {
                UseCount = 1;
            }
            else
            {
                UseCount = 5;
            }
        }

        isTemplate = true;

        // The default-type entry never shows a count badge.
        if (ShowName.text != "默认类型")
        {
            OnShowCount();
            SetCount();
        }       
    }

    /// <summary>
    /// 设置描述
    /// </summary>
    public void SetCount()
    {
        // For example, a UseCount of 5 shows as "×5".
        CountText.text = "×" + UseCount;
    }

    public void AddCount()
    {
        UseCount += 1;
        SetCount();
    }

    public void SubCount()
    {
        UseCount -= 1;
        SetCount();
    }

    public void SetDefault()
    {
        // Restores the same starting count as SetTemplateEvent and clears the selection tag; the
        // count badge stays visible or hidden as it was.
        if (Type == ResDataEnum.Door || Type == ResDataEnum.Floor || Type == ResDataEnum.Wall)
        {
            UseCount = 1;
        }
        else if(ShowName.text == "默认类型")
        {
            UseCount = 1;
        }
        else
        {
            UseCount = 5;
        }

        SetCount();

        OnUnShowTog();
    }

    public void OnShowTog()
    {
        isUse = true;
        Tag.SetActive(true);
    }

    public void OnUnShowTog()
    {
        isUse = false;
        Tag.SetActive(false);
    }

    public void OnShowCount()
    {
        CountTag.SetActive(true);
    }

    public void OnUnShowCount()
    {
        CountTag.SetActive(false);
    }
}
