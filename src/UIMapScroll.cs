/*
 * An empty subclass of xUIScroll that adds no members of its own.
 */
using UnityEngine;

public class UIMapScroll : xUIScroll
{

}
