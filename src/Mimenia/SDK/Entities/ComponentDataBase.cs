/*
 * Base for the per-entity runtime record of a component. Init binds the record to an entity, to
 * its component and to the entity's settings for that component, then registers it so the
 * component's Update can call UpdateFrame and UpdateSecond. When a view is attached, the record
 * keeps it and adds any Unity components named by RequireComponent attributes on the record's
 * class that the view lacks. Destroy runs OnDestroy before unregistering, and the serialization
 * hooks return nothing by default.
 */
using Mimenia.SDK.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    [Serializable]
    public class ComponentDataBase<TComponent, TSettings>
        :ISerializable<JsonObject>,iComponentData
        where TComponent : iComponent
        where TSettings : ComponentSettingsBase
    {
        /// <summary>
        /// This field is static, so there is one cache per constructed generic type, filled from
        /// the first instance that applies components.
        /// </summary>
        private static List<Type> RequiredComponents = null;

        [SerializeField]
        private EntityBase entity = null;
        [SerializeField]
        private TComponent owner;
        [SerializeField]
        private TSettings settings;

        protected EntityView View = null;


        #region properties

        public EntityBase Entity{
            get
            {
                return entity;
            }
        }

        public TComponent Owner
        {
            get { return owner; }
        }

        public iComponent GetOwner
        {
            get { return (iComponent)owner; }
        }

        public TSettings Settings
        {
            get { return settings; }
        }

        public iComponentSettings GetSettings
        {
            get { return (iComponentSettings)settings; }
        }
        #endregion
        #region api

        public void Init(EntityBase _entity, iComponent _component)
        {
            entity = _entity;

            owner = (TComponent)_component;
            // Settings come from the entity's data, looked up by the component.
            settings = (TSettings)_entity.EntityData.GetSettings( _component );

            // Registering before OnInit means the record is already in the component's lists when
            // OnInit runs.
            Owner.Subscribe( this );
            OnInit();
        }

        public void Destroy()
        {
            OnDestroy(); Owner.Unsubscribe( this );
        }

        List<Type> GetRequirements()
        {
            var compType = GetType();

            // Reads Unity's RequireComponent attributes from this data class. Each attribute can
            // name up to three types; empty slots are null and are skipped.
            RequireComponent[] req = (RequireComponent[])compType.GetCustomAttributes( typeof( RequireComponent ), true );
            var types = new List<Type>();
            foreach( var R in req )
            {
                var attributes = new Type[] { R.m_Type0, R.m_Type1, R.m_Type2 };
                foreach( var A in attributes )
                    if( A != null )
                        types.Add( A );
            }

            return types;
        }

        void ApplyComponents()
        {
            if( RequiredComponents == null )
            {
                RequiredComponents = GetRequirements();
            }

            foreach( var R in RequiredComponents )
            {
                // A required type already present anywhere under the view, outside the ChildNode
                // subtree, is not added again.
                var found = GetComponentInChildren( R, Entity.ViewObject.Transform, Entity.ViewObject.ChildNode );
                if( found == null )
                    View.gameObject.AddComponent( R );
            }
        }

        public static Component GetComponentInChildren(Type _type, Transform _object, Transform _exclude = null)
        {
            // Reaching the excluded transform skips it and its whole subtree.
            if( _object == _exclude ) return null;

            var comp = _object.GetComponent( _type );
            if( comp != null )
                return comp;

            // The search is depth-first: the object itself wins, then its children from last to
            // first.
            if( _object.childCount > 0 )
                for( int i = _object.childCount - 1; i >= 0; i-- )
                {
                    Component child = GetComponentInChildren( _type, _object.GetChild( i ), _exclude );
                    if( child != null )
                        return child;
                }
            return null;
        }

        public TComp GetComponent<TComp>() where TComp : class
        {
            if( this.View == null )
                return null;

            // Searches inactive children too, and returns null while no view is attached.
            return this.View.gameObject.GetComponentInChildren<TComp>( true );
        }




        /// <summary> Called when this Component data is initialized for an Entity </summary>
        protected virtual void OnInit()
        {
        }

        /// <summary> Called when this Component data is destroyed </summary>
        protected virtual void OnDestroy()
        {

        }

        /// <summary> Virtual Method to do on Update() </summary>
        public virtual void UpdateFrame(){

        }

        /// <summary> Virtual Method to do onPASSIVE update(), which is called each second ( might not be exact ) </summary>
        public virtual void UpdateSecond(float _delta){
            
        }
              

        /// <summary>
        /// Load View for this component
        /// </summary>
        public virtual void OnViewEnable(EntityView _viewObject){

            // View is set before ApplyComponents, which adds the missing components to it.
            this.View = _viewObject;
            ApplyComponents();
        }

        /// <summary>
        /// Release View of this component
        /// </summary>
        public virtual void OnViewDisable(){
            View = null;
        }

        /// <summary> In Editor Representation </summary>
        public virtual void OnEditorGUI() {}

        /// <summary> Called when Entity.State changed. Use it for updating Animators/Particles/etc </summary>
        public virtual void OnStateChanged(byte _stateIndex){

        }

        #region Serialization
        public virtual JsonObject Serialize()
        {
            return null;
        }

        public virtual void Deserialize(JsonObject _data)
        {

        }

        #endregion

        public string NameShort()
        {
            return Owner.NameShort();
        }

        #endregion
    }
}
