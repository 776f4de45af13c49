/*
 * Exposes a texture and a picked flag as statics that any script can use.
 */
using UnityEngine;

public class OpenFilePanel: MonoBehaviour
{

    public static Texture2D texture;
    public static bool picked;

	public static void Apply()
    {
    }

}
