/*
 * Converts between dotted decimal text and a code with two hex digits per part, so "255.10"
 * becomes "FF0A" and back.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class HudJoinCode : MonoBehaviour
{
    public string CodeToAddress(string code)
    {
        string returnString = "";
        // The split falls after each even character position except the end, so "FF0A" yields "FF"
        // and "0A".
        foreach (string str in Regex.Split(code, @"(?<=^(?:.{2})+)(?!$)"))
        {
            returnString += int.Parse(str, System.Globalization.NumberStyles.HexNumber) + ".";
        }
        return returnString.TrimEnd('.');
    }

    public string AddressToCode(string ipAddress)
    {
        string returnString = "";
        foreach(string str in ipAddress.Split('.'))
        {
            int i = int.Parse(str);
            returnString += i.ToString("X2");
        }
        return returnString;
    }
}
