/*
 * Plain record of an object's id, resource, type, enabled flag and order.
 */
using UnityEngine;

public class ObjectData
{
    public int id;
    public string resource;
    public string type;
    public bool enabled;
    public int order;
}
