/*
 * Static helpers for turning enum values into display text and hex strings into Unity colors; the
 * UI item classes use both for their labels and their highlight colors.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

public static class ToolUtility
{
    /// <summary>
    /// 获取枚举的描述
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string GetEnumDescription(Enum value)
    {
        // Reads the DescriptionAttribute on the enum's named field and falls back to the member
        // name when the field has none.
        var fieldInfo = value.GetType().GetField(value.ToString());
        var attribute = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

        if (attribute.Length > 0)
        {
            return attribute[0].Description;
        }
        else
        {
            return value.ToString();
        }
    }

    public static Color CreateColor(this Color color,string colorString)
    {
        float r = 0;
        float g = 0;
        float b = 0;

        if (colorString.Contains("#"))
        {
            colorString = colorString.Replace("#", "");
        }
        // After "#" and every letter g to z are removed, only a six-character string is parsed.
        // For example, "EDE44D" gives r = 0xED = 237, so 237/255 ≈ 0.93. Any other length leaves
        // the color black.
        colorString = Regex.Replace(colorString.ToLower(), @"[g-zG-Z]", "");

        if (colorString.Length == 6)
        {
            var cv = colorString.ToCharArray();
            r = Convert.ToInt32(cv[0].ToString() + cv[1].ToString(), 16);
            g = Convert.ToInt32(cv[2].ToString() + cv[3].ToString(), 16);
            b = Convert.ToInt32(cv[4].ToString() + cv[5].ToString(), 16);
        }

        color=new Color(r / 255f, g / 255f, b / 255f);

        return color;
    }
}
