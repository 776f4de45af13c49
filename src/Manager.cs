using UnityEngine;

public class Manager : MonoBehaviour
{
    bool cursor;

    // Use this for initialization
    void Start()
    {
        cursor = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Escape or E toggles the cursor; after each toggle the flag equals Cursor.visible.
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.E))
        {
            if (cursor)
            {
                Cursor.visible = false;
            }
            else
            {
                Cursor.visible = true;
            }
            cursor = !cursor;
        }
    }
}
