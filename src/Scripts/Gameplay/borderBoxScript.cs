/*
 * Holds a type string and two tile numbers, with no behaviour.
 */
using UnityEngine;

public class borderBoxScript : MonoBehaviour
{
    public string type;
    public int tile1, tile2;
}
