/*
 * Builds and runs the resource panel. InitEvent loads icon entries, gives purchasable models ids,
 * and creates one template ResItem per entry. It also builds the filter buttons and a two-level
 * category menu. Clicking a template either swaps the floor or wall texture, or clones the
 * template into a placed item and asks UICtrl to load the model. In both cases it lowers the
 * template's remaining count. resItemList holds templates and placed items together, and
 * currResType, curChildItem, isOpen, isMove and isScreen carry the menu state between clicks.
 * InitEvent must run first, because the other methods index the lists it fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/*********************
 * UI资源界面
 *********************/
public class UIResView : MonoBehaviour
{
    #region UI变量
    public Button UpBtn;         //滑动屏幕
    public Button BottomBtn;     //滑动屏幕
    public Button ExitEditorBtn; //退出编辑模式

    public Button StorageBtn;//暂存
    public Button CancelBtn; //取消
    public Button SaveBtn;   //保存

    public Button ScreenBtn; //筛选

    public Text TipsShowText;               //头部文本

    public Transform ResTypeContent;        //资源类型内容
    public GameObject ResTypeItem;          //父类模型Item
    public GameObject ResChildItem;         //子类模型Item          
    public RectTransform ResListRect;       //资源Item规则容器      
    public Transform ResItemContent;        //资源显示内容           
    public GameObject Resitem;              //资源Item

    public Transform ScreenContent;         //筛选选项内容
    public GameObject ScreenItem;           //筛选选项

    public RectTransform tipsRect;          //头部文本
    public RectTransform btnListRect;       //侧边工具按钮
    public RectTransform resTypeRect;       //资源导航

    public UIPanelCtrl UICtrl;              //UI界面控制器
    public RectTransform ThemeRect;//顶部栏
    #endregion

    #region 其他变量
    public List<DIYModelData> ModelDataList = new List<DIYModelData>();//可购买的资源数据
    private List<ResItem> resItemList = new List<ResItem>();//资源实例化对象
    private List<ScreensItem> btnList = new List<ScreensItem>();//筛选选项集合
    
    private List<DIYModelData> resDataList = new List<DIYModelData>();//资源数据
    private List<ResTypeDataItem> resTypeItemList = new List<ResTypeDataItem>(); //资源类型Item集合

    private bool isMove;//判断资源界面是否显示
    private bool isOpen;//资源类型按钮是否打开
    private bool isScreen;//筛选按钮

    private ResTypeEnum currResType;//当前选择的父类资源类型
    private ResItem currResItem;//当前选择的资源Item(floor、wall类型判断用)
    private ScreensItem currBtn;//当前选择的筛选选项

    private ResTypeDataItem curChildItem;   //当前选择的子类资源类型

    protected static readonly int baseMap = Shader.PropertyToID("_BaseMap");

    private CameraMove cameraCtrl;
    #endregion

    #region 初始化
    /// <summary>
    /// The order matters: LoadRes fills resDataList before the id loop and before the templates are
    /// created from it.
    /// </summary>
    public void InitEvent(UIPanelCtrl uiCtrl)
    {
        UICtrl = uiCtrl;

        LoadRes();
    
        ShowTipsText("暂无选择");
        // The panel starts at the same y that SetResTypeItemState uses when the menu closes;
        // choosing a sub-category moves it to -600.
        SetResPanelState(-1000);

        ThemeRect.gameObject.SetActive(true);
        // The theme bar starts at the x it returns to on close; opening the Theme category moves
        // it to -933.
        ThemeRect.anchoredPosition3D = new Vector3(-1490, 0, 0);
        ScreenItem.SetActive(false);
        Resitem.SetActive(false);
        ResTypeItem.SetActive(false);
        ResChildItem.SetActive(false);

        ScreenContent.gameObject.SetActive(false);

        // Camera.main must carry a CameraMove, because placed-item clicks ask it for the camera
        // direction.
        cameraCtrl = Camera.main.GetComponent<CameraMove>();

        ExitEditorBtn.onClick.AddListener(() =>
        {
            Application.Quit();
        });

        //暂存按钮
        StorageBtn.onClick.AddListener(() =>
        {
            // Clears the scene, then destroys placed items, listing them first because items are
            // removed from resItemList as it goes. Templates get SetDefault, and both the wall and
            // ground textures are cleared.
            UICtrl.ClearAllModel();

            List<ResItem> placedItems=resItemList.Where(F=>F.isTemplate==false).ToList();
            for (int i = 0; i < placedItems.Count; i++)
            {
                Destroy(placedItems[i].gameObject);
                resItemList.Remove(placedItems[i]);
            }

            for (int i = 0; i < resItemList.Count; i++)
            {
                resItemList[i].SetDefault();
            }

            MeshGridHandler.instance.SetWallTexture(null);
            UICtrl.Ground.GetComponent<MeshRenderer>().material.SetTexture(baseMap, null);
        });

        //保存按钮
        SaveBtn.onClick.AddListener(() =>
        {
            if (isOpen)
            {
                // Passing the current parent type item closes the open menu.
                SetResTypeItemState(resTypeItemList.Find(F => F.ParentType == -1 && F.Type == (int)currResType));
            }
        });

        CancelBtn.onClick.AddListener(()=>
        {
            UICtrl.CancelEvent();
        });

        //筛选按钮
        ScreenBtn.onClick.AddListener(()=>
        {
            // The filter list only toggles here; picking a filter or a sub-category closes it
            // again and resets isScreen.
            isScreen = !isScreen;
            
            ScreenContent.gameObject.SetActive(isScreen);
        });

        //初始化筛选Item
        foreach (ScreenEnum item in Enum.GetValues(typeof(ScreenEnum)))
        {
            var screenItem = Instantiate(ScreenItem);
            screenItem.SetActive(true);
            screenItem.transform.SetParent(ScreenContent);
            screenItem.transform.position = Vector3.zero;
            screenItem.transform.localEulerAngles = Vector3.zero;
            screenItem.transform.localScale = Vector3.one;

            ScreensItem screenitem = new ScreensItem();
            screenitem.Init(screenItem, item);
            screenitem.OnClick = SetScreenType;
            btnList.Add(screenitem);
        }

        currBtn = btnList[0];
        currBtn.OnSelect();

        //初始化父类模型
        foreach (ResTypeEnum item in Enum.GetValues(typeof(ResTypeEnum)))
        {
            var go = Instantiate(ResTypeItem);
            go.SetActive(true);
            go.transform.SetParent(ResTypeContent);
            go.transform.position = Vector3.zero;
            go.transform.localEulerAngles = Vector3.zero;
            go.transform.localScale = Vector3.one;

            ResTypeDataItem resTypeItem = new ResTypeDataItem();
            // ParentType -1 marks a top-level item; SetResTypeItemState and the Save button rely
            // on it to tell parents from children.
            resTypeItem.Init(go, ToolUtility.GetEnumDescription(item), (int)item, -1);
            resTypeItem.OnClick = (Item) =>
            {
                SetResTypeItemState(Item);
            };

            // Values below 2000 become children of Decoration, values from 2000 upward children of
            // Furniture; other parent types get no children. Children are parented after their
            // parent object, so they follow it in the menu layout.
            foreach (ResDataEnum type in Enum.GetValues(typeof(ResDataEnum)))
            {
                switch (item)
                {
                    //添加装饰模型的子类
                    case ResTypeEnum.Decoration:
                        {
                            if ((int)type < 2000)
                            {
                                CreateChildTypeItem(type, item);
                            }
                        }
                        break;
                    //添加家具模型的子类
                    case ResTypeEnum.Furniture:
                        {
                            if ((int)type >= 2000)
                            {
                                CreateChildTypeItem(type, item);
                            }
                        }
                        break;
                }
            }

            resTypeItemList.Add(resTypeItem);
        }

        //为可购买的资源分配可用的ID
        int id = 0;

        // resDataList already holds the default entry (Id -1) and the icon entries, whose Id is
        // their file index. Skipped .meta files leave gaps in those ids. Each model takes the
        // lowest free id above the previous one. For example, icon ids {0, 2} give three models
        // the ids 1, 3 and 4.
        for (int i = 0; i < ModelDataList.Count; i++)
        {
            //寻找可用的ID
            while (resDataList.Find(F => F.Id == id) != null)
            {
                id++;
            }

            ModelDataList[i].Id = id;
            id++;
        }
        // Models join resDataList only after the loop. Uniqueness among them relies on id always
        // increasing.
        resDataList.AddRange(ModelDataList);

        // Templates are created in resDataList order, so resItemList[0] is the default entry (Id
        // -1) that the floor and wall views show.
        for (int i = 0; i < resDataList.Count; i++)
        {
            var resitem = CreateResItem();
            resitem.InitEvent(resDataList[i]);
            resitem.SetTemplateEvent();
            resitem.OnClick = temp =>
            {
                //floor与wall类型重置为当前选择的父类
                if (temp.ShowName.text == "默认类型")
                {
                    // The default entry takes the type of the chosen sub-category, so the one
                    // entry serves as default for both floor and wall.
                    temp.Type = (ResDataEnum)curChildItem.Type;
                }

                //floor和wall的数量为1，因此需要先判断当前有没有被使用的地板和墙壁，有则移除使用状态，再加载新的
                switch (temp.Type)
                {
                    case ResDataEnum.Floor:
                    case ResDataEnum.Wall:
                        {
                            //判断当前是否有使用
                            currResItem = CheckCurrResUseState(temp.Type, true);

                            if (currResItem != null)
                            {
                                //移除选中状态
                                currResItem.OnUnShowTog();
                                //返还已使用的数量
                                currResItem.AddCount();
                                //显示数量
                                currResItem.OnShowCount();
                            }

                            //加载地板材质
                            if(temp.Type==ResDataEnum.Floor)
                            {
                                UICtrl.Ground.GetComponent<MeshRenderer>().material.SetTexture(baseMap, temp.ResData.Icon);
                            }
                            else
                            {
                                MeshGridHandler.instance.SetWallTexture(temp.ResData.Icon);
                            }

                            //显示选中状态
                            if (temp.ResData.Id != -1)
                            {
                                temp.OnShowTog();
                            }
                            //扣除数量
                            temp.SubCount();
                            //是否隐藏资源
                            if (temp.UseCount == 0)
                            {
                                temp.OnUnShowCount();
                            }
                        }
                        break;
                }

                // Floor and wall only swap a texture; no model is placed for them.
                if (temp.Type == ResDataEnum.Floor || temp.Type == ResDataEnum.Wall)
                {
                    return;
                }

                //实例化资源
                var placedItem = CreateResItem();
                placedItem.gameObject.SetActive(true);
                // The placed item gets a clone of the template's data with a fresh id from
                // GetmodelData, so it can later be matched to its model controller.
                placedItem.InitEvent(GetmodelData(temp.ResData));
                placedItem.OnShowTog();
                placedItem.OnClick = childtemp=>
                {
                    // If a controller with the same type and id exists, the click goes through
                    // only when the camera direction check passes for that model's ModelDirType.
                    var modelCtrl = UICtrl.modelControllers.Find(F => F.ResData.Type == childtemp.ResData.Type && F.ResData.Id == childtemp.ResData.Id);
                    if (modelCtrl != null)
                    {
                        if (cameraCtrl.GetCurrCameraDir(modelCtrl.ModelDirType) == false)
                        {
                            return;
                        }
                    }
                    UICtrl.OnClickProp(childtemp.ResData);
                };

                //将实例化的资源添加到列表中
                resItemList.Add(placedItem);

                //加载新模型
                UICtrl.LoadModel(placedItem.Type, placedItem.ResData);

                //扣除相同资源的数量
                temp.SubCount();
                //是否隐藏资源
                if (temp.UseCount == 0)
                    temp.gameObject.SetActive(false);

                // Placing a model hides the whole UI.
                SetUIState(false);

            };

            resItemList.Add(resitem);
        }
    }

    /// <summary>
    /// 初始化子类模型
    /// </summary>
    /// <param name="type"></param>
    private void CreateChildTypeItem(ResDataEnum type, ResTypeEnum parentType)
    {
        var go = Instantiate(ResChildItem);
        // Child items start hidden; SetResTypeItemState shows those whose ParentType matches the
        // opened parent.
        go.SetActive(false);
        go.transform.SetParent(ResTypeContent);
        go.transform.position = Vector3.zero;
        go.transform.localEulerAngles = Vector3.zero;
        go.transform.localScale = Vector3.one;

        ResTypeDataItem resTypeItem = new ResTypeDataItem();
        resTypeItem.Init(go, ToolUtility.GetEnumDescription(type), (int)type, (int)parentType);
        resTypeItem.OnClick = (resitem) =>
        {
            // Moves the highlight to this child, resets the filter to the first button, and raises
            // the panel only on the first pick. It then closes the filter list and lists this
            // child's items.
            if (curChildItem != null)
            {
                curChildItem.UnOnSelect();
                curChildItem = null;
            }

            curChildItem = resitem;
            curChildItem.OnSelect();
            if (currBtn != null)
            {
                currBtn.UnOnSelect();
                currBtn = btnList[0];
                currBtn.OnSelect();
            }

            if (isMove == false)
            {
                isMove = true;
                SetResPanelState(-600);
            }

            if (isScreen == true)
            {
                isScreen = false;
                ScreenContent.gameObject.SetActive(false);
            }

            SetResItemListData((ResDataEnum)(resitem.Type));

            // currResType was set when the parent opened, so the tip reads "<parent
            // description>/<child label>".
            var str = ToolUtility.GetEnumDescription(currResType) + "/" + resitem.ShowText.text;
            ShowTipsText(str);
        };

        resTypeItemList.Add(resTypeItem);
    }

    /// <summary>
    /// 实例化资源界面上的资源Item
    /// </summary>
    /// <returns></returns>
    private ResItem CreateResItem()
    {
        var go = Instantiate(Resitem);
        go.SetActive(false);
        go.transform.SetParent(ResItemContent);
        go.transform.position = Vector3.zero;
        go.transform.localEulerAngles = Vector3.zero;
        go.transform.localScale = Vector3.one;

        return go.GetComponent<ResItem>();
    }

    /// <summary>
    /// 将资源界面上的资源Item克隆到数据库中的资源Item
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private DIYModelData GetmodelData(DIYModelData data)
    {
        // Picks the lowest id not used by any placed item, of any type. For example, placed ids
        // {0, 1, 3} give 2. Template ids are ignored.
        int id = 0;
        DIYModelData model = data.Clone() as DIYModelData;

        while (resItemList.Find(F => F.ResData.Id == id && F.isTemplate == false) != null)
        {
            id++;
        }

        model.Id = id;

        return model;
    }
    #endregion


    #region 模型界面状态
    /// <summary>
    /// 设置父类模型的选择状态
    /// </summary>
    /// <param name="item"></param>
    private void SetResTypeItemState(ResTypeDataItem item)
    {
        // Every child is hidden first, so opening one parent never leaves another parent's
        // children visible.
        for (int i = 0; i < resTypeItemList.Count; i++)
        {
            if (resTypeItemList[i].ParentType != -1)
            {
                resTypeItemList[i].Item.SetActive(false);
            }
        }

        isOpen = !isOpen;

        if (isOpen)
        {
            var type = (ResTypeEnum)(item.Type);
            switch (type)
            {
                case ResTypeEnum.Decoration:
                case ResTypeEnum.Furniture:
                    {
                        for (int i = 0; i < resTypeItemList.Count; i++)
                        {
                            if (resTypeItemList[i].ParentType == item.Type)
                            {
                                resTypeItemList[i].Item.SetActive(true);
                            }
                        }
                    }
                    break;
                case ResTypeEnum.Theme:
                    {
                        ThemeRect.DOAnchorPosX(-933, 0.05f);
                        ShowTipsText("主题");
                    }
                    break;
            }
        }
        else
        {
            // Closing resets the panel position, the tip text and the child selection, and slides
            // the theme bar back if Theme was open.
            isMove = false;
            SetResPanelState(-1000);
            ShowTipsText("暂无选择");

            if (curChildItem != null)
            {
                curChildItem.UnOnSelect();
                curChildItem = null;
            }

            if (currResType == ResTypeEnum.Theme)
            {
                ThemeRect.DOAnchorPosX(-1490, 0.05f);
            }

            // A click on a different parent closes the current one and then recurses to open the
            // new one. For example, with Decoration open, a click on Furniture turns isOpen false
            // and then true, and the recursive call sets currResType to Furniture. The return
            // stops the outer call from setting state a second time.
            if ((int)currResType != item.Type)
            {
                SetResTypeItemState(item);

                return;
            }
        }

        UICtrl.ChangeEditBtnState(isOpen);
        currResType = (ResTypeEnum)(item.Type);        
    }

    /// <summary>
    /// 设置资源界面上的数据显示
    /// </summary>
    /// <param name="type"></param>
    private void SetResItemListData(ResDataEnum type)
    {
        // Hides everything, then shows the default entry for floor and wall. Of the items of this
        // type, it shows placed items and templates with a count left.
        for (int i = 0; i < resItemList.Count; i++)
        {
            resItemList[i].gameObject.SetActive(false);
        }

        if (type == ResDataEnum.Floor || type == ResDataEnum.Wall)
        {
            resItemList[0].gameObject.SetActive(true);
        }

        var values = resItemList.Where(F => F.Type == type).ToList();
        for (int i = 0; i < values.Count; i++)
        {
            if (values[i].isTemplate == false || values[i].UseCount != 0)
            {
                values[i].gameObject.SetActive(true);
            }

        }
    }

    /// <summary>
    /// 筛选事件
    /// </summary>
    /// <param name="btn"></param>
    private void SetScreenType(ScreensItem btn)
    {
        int i;
        for (i = 0; i < resItemList.Count; i++)
        {
            resItemList[i].gameObject.SetActive(false);
        }

        // Before a sub-category is chosen, -1 matches no item, so the list stays empty. Floor and
        // wall are the child types that also get the default entry.
        int childType = curChildItem != null ? curChildItem.Type : -1;
        if (childType == (int)ResDataEnum.Floor || childType == (int)ResDataEnum.Wall)
        {
            resItemList[0].gameObject.SetActive(true);
        }

        if (currBtn != null)
        {
            currBtn.UnOnSelect();
        }

        var type = btn.Type;
        switch (type)
        {
            case ScreenEnum.All:
                // Under All, floor and wall entries show even at a count of zero, matching the
                // click handler, which only hides their count.
                for (i = 0; i < resItemList.Count; i++)
                {
                    if (resItemList[i].Type == (ResDataEnum)childType)
                    {
                        if (resItemList[i].Type == ResDataEnum.Floor || resItemList[i].Type == ResDataEnum.Wall)
                        {
                            resItemList[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            if (((resItemList[i].isTemplate == true && resItemList[i].UseCount != 0) || resItemList[i].isTemplate == false))
                            {
                                resItemList[i].gameObject.SetActive(true);
                            }
                        }
                    }
                }
                break;
            //已使用的
            case ScreenEnum.OnUse:
                for (i = 0; i < resItemList.Count; i++)
                {
                    if (resItemList[i].Type == (ResDataEnum)childType)
                    {
                        if (resItemList[i].isUse == true)
                        {
                            resItemList[i].gameObject.SetActive(true);
                        }
                    }
                }
                break;
            //未使用的
            case ScreenEnum.UnUse:
                for (i = 0; i < resItemList.Count; i++)
                {
                    if (resItemList[i].Type == (ResDataEnum)childType)
                    {
                        // Unused items are shown only while their count is not zero.
                        if (resItemList[i].isUse == false && resItemList[i].UseCount != 0 )
                        {
                            resItemList[i].gameObject.SetActive(true);
                        }
                    }
                }
                break;
        }

        // The chosen filter becomes current and the filter list closes, whichever filter was
        // picked.
        currBtn = btn;
        currBtn.OnSelect();
        isScreen = false;
        ScreenContent.gameObject.SetActive(false);
    }
    #endregion

    /// <summary>
    /// 检查当前资源使用状态
    /// </summary>
    /// <param name="type">资源类型</param>
    /// <param name="isUse">是否使用</param>
    /// <returns></returns>
    private ResItem CheckCurrResUseState(ResDataEnum type, bool isUse)
    {
        // Returns the first match in list order, or null.
        return resItemList.Find(F => F.Type == type && F.isUse == isUse);
    }

    /// <summary>
    /// 模型购买后设置模型
    /// </summary>
    /// <param name="data"></param>
    public void SetCollectModel(DIYModelData data)
    {
        // Gives one count back to the first template of the data's type and destroys the placed
        // item with the same id and type.
        var tempResItem = resItemList.Find(F => F.isTemplate == true && F.Type == data.Type);
        if (tempResItem != null)
        {
            tempResItem.AddCount();

            // The template is revealed only if its category is the one currently listed; none
            // is listed once the menu is closed.
            if (curChildItem != null && (int)tempResItem.Type == curChildItem.Type)
            {
                tempResItem.gameObject.SetActive(true);
            }


            var resItem = resItemList.Find(F => F.ResData.Id == data.Id && F.isTemplate == false && F.Type == data.Type);

            if (resItem != null)
            {
                resItemList.Remove(resItem);
                Destroy(resItem.gameObject);
            }

        }
    }

    /// <summary>
    /// 资源面板是否滑出
    /// </summary>
    /// <param name="to"></param>
    private void SetResPanelState(float to)
    {
        // Tweens the panel's y over 0.05 s; InitEvent and the menu code use -1000 and -600.
        ResListRect.DOAnchorPosY(to, 0.05f);
    }

    /// <summary>
    /// 显示导航文本
    /// </summary>
    /// <param name="str"></param>
    private void ShowTipsText(string str)
    {
        TipsShowText.text = str;
    }

    /// <summary>
    /// 加载资源
    /// </summary>
    private void LoadRes()
    {
        string FileName = string.Empty;
        string path = Application.dataPath + "/Resources/Icon";        

        var model = new DIYModelData();
        // The default entry goes first, so it sits at index 0 in resDataList and later
        // resItemList.
        model.Id = -1;
        model.FileName = "默认类型";
        model.Icon = null;

        resDataList.Add(model);

        if (Directory.Exists(path))
        {
            DirectoryInfo dirInfo = new DirectoryInfo(path);

            // Files are read recursively. Each Id is the file's index in this array, so skipped
            // .meta files leave gaps.
            var files = dirInfo.GetFiles("*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                if (!files[i].Name.EndsWith(".meta"))
                {
                    FileName = Path.GetFileNameWithoutExtension(files[i].Name);

                    var tex = Resources.Load<Texture2D>("Icon/" + FileName);

                    DIYModelData data = new DIYModelData()
                    {
                        Id = i,
                        FileName = FileName,

                        Icon = tex,
                    };

                    //判断地板与墙体
                    if (FileName.Contains("floor"))
                    {
                        data.Type = ResDataEnum.Floor;

                    }
                    else if (FileName.Contains("wall"))
                    {
                        data.Type = ResDataEnum.Wall;
                    }

                    resDataList.Add(data);
                }
            }
        }
    }

    /// <summary>
    /// 显示与隐藏所有UI
    /// </summary>
    /// <param name="isState"></param>
    public void SetUIState(bool isState)
    {
        if (isState)
        {
            // Showing moves the tool buttons and the navigation in and slides the tips in after
            // the navigation tween completes. The panel is raised again only if a menu is open.
            btnListRect.DOAnchorPosX(0, 0.05f);
            resTypeRect.DOAnchorPosX(-1200, 0.05f).OnComplete(() =>
             {
                 tipsRect.DOAnchorPosX(-925, 0.05f);
             });

            if (isOpen)
            {
                SetResPanelState(-600);
            }

        }
        else
        {
            // Hiding runs in reverse: the tips go first and the navigation follows on completion,
            // while the panel drops to -1000.
            btnListRect.DOAnchorPosX(150, 0.05f);
            tipsRect.DOAnchorPosX(-1090, 0.05f).OnComplete(() =>
            {
                resTypeRect.DOAnchorPosX(-1410, 0.05f);
            });

            SetResPanelState(-1000);
        }
    }
}

/// <summary>
/// 资源类型Item
/// </summary>
public class ResTypeDataItem
{
    public GameObject Item;
    public Text ShowText;

    /// <summary>
    /// Type holds a ResTypeEnum value for parents and a ResDataEnum value for children.
    /// </summary>
    public int Type;                   //类型
    /// <summary>
    /// -1 for top-level items; otherwise the parent's ResTypeEnum value.
    /// </summary>
    public int ParentType;              //父类型

    public Action<ResTypeDataItem> OnClick; //点击事件

    /// <summary>
    /// 初始化Item信息
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="name">类型文本</param>
    /// <param name="typeIndex">类型枚举</param>
    /// <param name="parent">父类枚举</param>
    public void Init(GameObject obj, string name, int typeIndex,int parent)
    {
        Item = obj;

        Type = typeIndex;

        ParentType = parent;

        ShowText = obj.GetComponentInChildren<Text>();
        ShowText.text = name;

        // OnClick is read at click time, so callers can assign it after Init, as UIResView does.
        obj.GetComponent<Button>().onClick.AddListener(() =>
        {
            OnClick?.Invoke(this);
        });

    }

    public void OnSelect()
    {
        // Selected items are painted yellow and deselected ones dark grey, both from hex strings
        // through CreateColor.
        Item.GetComponent<Image>().color = new Color().CreateColor("EDE44D");
    }

    public void UnOnSelect()
    {
        Item.GetComponent<Image>().color = new Color().CreateColor("333233");
    }
}

/// <summary>
/// 资源界面筛选Item
/// </summary>
public class ScreensItem
{
    public GameObject Item;
    public ScreenEnum Type;

    public Action<ScreensItem> OnClick;

    public void Init(GameObject obj,ScreenEnum type)
    {
        Item = obj;
        Type = type;

        Item.GetComponentInChildren<Text>().text = ToolUtility.GetEnumDescription(type);

        Item.GetComponent<Button>().onClick.AddListener(() =>
        {
            OnClick?.Invoke(this);
        });

        // Buttons start deselected, which makes them fully transparent white.
        UnOnSelect();
    }

    public void OnSelect()
    {
        Item.GetComponent<Image>().color = new Color().CreateColor("EDE44D");
    }

    public void UnOnSelect()
    {
        Item.GetComponent<Image>().color = new Color(1,1,1,0);
    }
}
