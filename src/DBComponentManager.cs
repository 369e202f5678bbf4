/*
 * Keeps a serialized list of component instances, each a ScriptableObject stored as a hidden
 * sub-asset of the manager. Create builds the manager itself as a sub-asset of a Database.
 * AddComponent and RequestComponent create at most one component per type through ComponentLink.
 * The RemoveComponent overloads resolve a link, destroy its instance and then drop it from the
 * list. Every change marks the manager dirty through EditorTools so the edit is kept.
 */
using Mimenia.SDK.Entities;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles all the Components of the Database
/// </summary>
public class DBComponentManager : ScriptableObject
{
    /// <summary>
    /// The private constructor leaves ScriptableObject.CreateInstance, as used in Create, as the
    /// way to get an instance.
    /// </summary>
    private DBComponentManager() { }

    [Serializable]
    public class ComponentLink
    {
        /// <summary>
        /// The type must implement iComponent or the cast below throws. The new instance is named
        /// by its NameShort and stored as a sub-asset of _owner, and OnCreate runs only after that.
        /// </summary>
        public ComponentLink(ScriptableObject _owner, Type _componentType)
        {
            ComponentType = _componentType;

            Component = ScriptableObject.CreateInstance(_componentType);
            Component.hideFlags = HideFlags.HideInHierarchy;
            iComponent comp = (iComponent)Component;

            Component.name = comp.NameShort();

            EditorTools.SetDirtySafe(Component);
            Debug.Log("Component " + comp.NameFull() + " created.");

            EditorTools.AddObjectToAsset(Component, _owner);

            comp.OnCreate();
        }

        [SerializeField]
        private Type componentType;
        public ScriptableObject Component;

        public Type ComponentType
        {
            // Unity does not serialize System.Type, so after a reload the field is null and the
            // type is rebuilt from the stored instance.
            get { if (componentType == null) componentType = Component.GetType(); return componentType; }
            set { componentType = value; }
        }

        public void Destroy()
        {
            Debug.Log("Component " + ((iComponent)Component).NameFull() + " destroyed.");
            // Passing true to DestroyImmediate permits destroying the instance even though it is
            // an asset.
            DestroyImmediate(Component, true);
        }
    }

    #region properties
    [SerializeField]
    List<ComponentLink> _components = new List<ComponentLink>();

    #endregion

    #region API

    public static DBComponentManager Create(Database _db)
    {
        DBComponentManager _cd_ = ScriptableObject.CreateInstance<DBComponentManager>();
        _cd_.name = "components";
        _cd_.hideFlags = HideFlags.HideInHierarchy;
        EditorTools.AddObjectToAsset(_cd_, _db);
        return _cd_;
    }

    /// <summary>
    /// Lookup is by exact type, so each type appears at most once; a second request logs a warning
    /// and returns the existing instance.
    /// </summary>
    public iComponent AddComponent(Type _type)
    {
        var found = _GetComponent(_type);

        if(found != null)
        {
            Debug.LogWarning("Component " + found.ComponentType.Name + " do already exist.");
            return (iComponent)found.Component;
        }


        ComponentLink link = new ComponentLink(this, _type);
        _components.Add(link);
        EditorTools.SetDirtySafe(this);
        return (iComponent)link.Component;
    }

    public void RemoveComponent<TComp>() where TComp : iComponent
    {
        RemoveComponent( _GetComponent<TComp>() );
    }

    public void RemoveComponent( iComponent _component )
    {
        RemoveComponent( _GetComponent( _component ) );
    }

    public void RemoveComponent(ComponentLink _component)
    {
        if( _component == null ) return;

        _component.Destroy();
        _components.Remove( _component );
        EditorTools.SetDirtySafe(this);
    }

    private ComponentLink _GetComponent( iComponent _component )
    {
        // Matches by reference against the stored instance.
        return _components.Find( t => (object)t.Component == _component );
    }

    private ComponentLink _GetComponent( Type _componentType )
    {
        return _components.Find( t => t.ComponentType == _componentType );
    }

    private ComponentLink _GetComponent<TComp>() where TComp : iComponent
    {
        // Compares exact runtime types, so an instance of a subclass of TComp is not found.
        return _components.Find( t => t.Component.GetType() == typeof( TComp ) );
    }

    /// <summary>
    /// Removes entries in place that are null or not held by this manager. The i-- keeps the index
    /// on the element that slid into the freed slot: with [a, x, b] where x is foreign, x is
    /// removed and b is then checked at index 1.
    /// </summary>
    public void CheckSelector( List<ScriptableObject> _selected )
    {
        for( int i = 0; i < _selected.Count; i++ )
        {
            var comp = (ScriptableObject)_selected[i];
            if( _components.Find( t => t.Component == comp ) == null || comp == null )
            {
                _selected.RemoveAt( i-- );
            }
        }
    }

    public List<iComponent> GetComponents()
    {
        List<iComponent> found = new List<iComponent>();

        foreach( ComponentLink I in _components )
            found.Add( (iComponent)I.Component );

        return found;
    }

    public TComp GetComponent<TComp>() where TComp : ScriptableObject, iComponent
    {
        var found = _GetComponent<TComp>();

        // Returns null when no component of exactly TComp exists.
        return found != null ? (TComp)found.Component : default(TComp);
    }

    /// <summary>
    /// Works like AddComponent but without the duplicate warning, so callers can ask for a
    /// component whether or not it already exists.
    /// </summary>
    public iComponent RequestComponent( Type _type )
    {
        var found = _GetComponent( _type );
        if( found == null )
            return AddComponent( _type );
        return (iComponent)found.Component;
    }

        #endregion
}
