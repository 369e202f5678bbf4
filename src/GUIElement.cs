using System;
using System.Collections.Generic;

/// <summary>
/// A kind of GUI element (windows, menus): keeps the elements of that kind and which of them are
/// opened, in the order they opened.
/// </summary>
public abstract class GUIElement<T> : GUIElementBase where T : GUIElement<T>
{
    public static readonly List<T> Opened = new List<T>();

    /// <summary>
    /// Makes the element of a type that GetElement asks for before it exists; the GUI manager sets
    /// it for windows.
    /// </summary>
    public static Func<Type, T> Create;

    static readonly List<T> elements = new List<T>();

    protected void MarkOpened()
    {
        Register((T)this);
        Opened.RemoveAll(e => e == null || e == this);
        Opened.Add((T)this);
        if (onThisOpened != null) onThisOpened();
    }

    protected void MarkClosed()
    {
        if (Opened.Remove((T)this) && onThisClosed != null) onThisClosed();
    }

    public static void Register(T _element)
    {
        elements.RemoveAll(e => e == null);
        if (!elements.Contains(_element)) elements.Add(_element);
    }

    public static U GetElement<U>() where U : T
    {
        elements.RemoveAll(e => e == null);
        U element = (U)elements.Find(e => e is U);
        if (element == null && Create != null) element = (U)Create(typeof(U));
        return element;
    }
}
