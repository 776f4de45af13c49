// Stand-in of the Outline effect component: its enabled flag is the outline.
using UnityEngine;

public class Outline : MonoBehaviour
{
}
