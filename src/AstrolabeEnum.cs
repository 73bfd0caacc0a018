/*
 * Enumerations for room props and resources: which way an item faces, specific resource kinds,
 * resource categories, prop placement types and a used/unused filter. Display labels are attached
 * as Description attributes from System.ComponentModel, or as Unity InspectorName labels for
 * RoomPropType.
 */
using System.ComponentModel;

/// <summary>
/// 道具朝向
/// </summary>
public enum ObjectDirection
{
    Ground,//地面
    Forward,//上
    Back,//下
    Left,//左
    Right,//右
}
public enum ResDataEnum
{
    #region 装潢
    /// <summary>
    /// Decoration entries are numbered from 1000 and furniture entries from 2000, which keeps the
    /// two groups in separate numeric blocks.
    /// </summary>
    [Description("地板")] Floor = 1000,
    [Description("墙面")] Wall = 1001,
    [Description("窗户")] Window = 1002,
    [Description("房门")] Door = 1003,
    #endregion

    #region 家具
    [Description("沙发")] Sofa = 2000,
    [Description("桌子")] Table = 2001,//茶几, 书桌, 餐桌
    [Description("盆栽")] PottedPlant = 2002,//植物喊盘栽
    [Description("地毯")] Carpet = 2003,//地面道具
    [Description("画框")] Picture = 2004,//墙面道具
    #endregion
}
/// <summary>
/// 房间资源类型
/// </summary>
public enum ResTypeEnum
{
    [Description("装潢")] Decoration = 0,
    [Description("家具")] Furniture = 1,
    [Description("主题")] Theme = 2,
}
/// <summary>
/// 房间道具类型
/// </summary>

public enum RoomPropType
{
    [UnityEngine.InspectorName("地面道具")]
    GroundProp,
    [UnityEngine.InspectorName("墙面道具")]
    WallProp,
    [UnityEngine.InspectorName("地毯")]
    Carpet,
    [UnityEngine.InspectorName("墙贴")]
    WallSticker,
    [UnityEngine.InspectorName("门")]
    Door,
}

////资源状态筛选
public enum ScreenEnum
{
    /// <summary>
    /// All is 0, so it is also the enum's default value.
    /// </summary>
    [Description("全部")]  All = 0,
    [Description("使用中")]  OnUse = 1,
    [Description("未使用")]  UnUse = 2,
}
