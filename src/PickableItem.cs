/*
 * Exposes the object's Rigidbody through Rb and switches its Outline highlight, which starts
 * hidden; the object needs an Outline component.
 */
using UnityEngine;

public class PickableItem : MonoBehaviour
{
    Rigidbody rb;

    public Rigidbody Rb
    {
        get { return rb; }
    }

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        gameObject.GetComponent<Outline>().enabled = false;
    }
    
    public void DisableOutline()
    {
        gameObject.GetComponent<Outline>().enabled = false;
    }

    public void EnableOutline()
    {
        gameObject.GetComponent<Outline>().enabled = true;
    }
}
