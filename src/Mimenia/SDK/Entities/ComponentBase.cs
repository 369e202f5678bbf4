/*
 * Base for database components. Each component is a ScriptableObject that owns settings assets of
 * type TSettings and keeps the runtime TData records of the entities using it. Settings are made
 * through MakeSettings, named, registered in ExistingSettings and stored as sub-assets of the
 * Database. Defaults exist once globally and once per category key. At runtime Init must run
 * first: it builds the delegates through which Subscribe and Unsubscribe place each record into
 * Objects and, depending on the class's ComponentUpdate attribute, into the per-frame and
 * per-second lists that Update walks.
 */
using UnityEngine;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// Inherited = false means a subclass without its own attribute gets no update lists, even if
    /// its base class has one.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class, Inherited = false )]
    internal class ComponentUpdate : Attribute
    {
        public UpdateEvent events;

        public ComponentUpdate( UpdateEvent _events )
        {
            events = _events;
        }
    }

    public abstract class ComponentBase<TSettings,TData>
        : ScriptableObject, iComponent
        where TSettings : ScriptableObject, iComponentSettings
        where TData : iComponentData, new()
    {

        /// <summary>
        /// These are built in Init; until then they are null and Subscribe and Unsubscribe do
        /// nothing.
        /// </summary>
        private Action<TData> subscriptor = null;
        private Action<TData> unsubscriptor = null;

        [SerializeField]
        Database owner = null;
        [SerializeField]
        private List<iComponentSettings> _existingSettings = null;

        protected readonly List<TData> Objects = new List<TData>();
        [SerializeField]
        ScriptableObject DefaultSettings;

        readonly List<TData> listUpdateSecond = new List<TData>();
        readonly List<TData> listUpdateFrame = new List<TData>();

        #region properties

        /// <summary>
        /// These are parallel lists: the value at an index is the default settings for the key at
        /// the same index.
        /// </summary>
        [SerializeField]
        private List<ScriptableObject> DefaultSettings_values = new List<ScriptableObject>();
        [SerializeField]
        private List<string> DefaultSettings_keys = new List<string>();

        public Database Owner
        {
            get
            {
                // Resolved lazily through EditorTools when the serialized reference is empty.
                if( owner == null ) owner = EditorTools.FindOfType<Database>( this );
                return owner;
            }
            set { owner = value; }
        }
        public abstract string NameShort();
        public abstract string NameFull();


        #endregion


        #region resources


        public List<iComponentSettings> ExistingSettings
        {
            get
            {
                // Built on first access from the TSettings assets EditorTools finds for this
                // object, then kept current by InitSettings and RemoveSettings.
                if( _existingSettings == null )
                {
                    _existingSettings = new List<iComponentSettings>();

                    var found = EditorTools.FindOfTypeAll<TSettings>(this);
                    foreach( var settings in found )
                    {
                        _existingSettings.Add((iComponentSettings)(TSettings)settings);
                    }
                }
                return _existingSettings;
            }
        }


        protected virtual void OnInit()
        {

        }

        protected virtual void OnUpdate()
        {

        }

        #region API

        /// <summary>
        /// Creates the category's defaults on first request. For example, key "Trees" names them
        /// "def_Trees", which InitSettings turns into "def_Trees_ANIM" for the animator;
        /// ComponentSettingsBase.GetCategory parses that form back to "Trees".
        /// </summary>
        public iComponentSettings GetDefaults( string _key )
        {
            int index = DefaultSettings_keys.IndexOf( _key );
            ScriptableObject s;
            if( index < 0 )
            {
                s = (ScriptableObject)(TSettings)MakeSettings( null, Owner, "def_" + _key, _key );
                DefaultSettings_values.Add( s );
                DefaultSettings_keys.Add( _key );
                EditorTools.SetDirtySafe( this );
            }else
            {
                s = DefaultSettings_values[index];
            }

            return (iComponentSettings)s;
        }

        public iComponentSettings GetDefaults(){

            if( DefaultSettings == null )
            {
                // Named "def", which becomes for example "def_ANIM"; a name with two parts makes
                // GetCategory read it as "_global".
                DefaultSettings = (ScriptableObject)(TSettings)MakeSettings( null, Owner, "def", "_global" );
                EditorTools.SetDirtySafe( this );
            }

            return (iComponentSettings)DefaultSettings;
        }

        public void ClearDefaults( string _key ){

            int index = DefaultSettings_keys.IndexOf( _key );
            if( index >= 0 )
            {
                // Destroy takes the settings out of its owner's list and deletes the asset. Then
                // both parallel lists drop the same index so they stay aligned.
                GetDefaults( _key ).Destroy();
                DefaultSettings_values.RemoveAt( index );
                DefaultSettings_keys.RemoveAt( index );
            }
        }

        public List<iComponentSettings> GetSettings()
        {
            return ExistingSettings;
        }

        public List<iComponentSettings> GetSettings(string _categoryKey)
        {
            List<iComponentSettings> result = new List<iComponentSettings>();
            foreach (iComponentSettings setting in ExistingSettings)
            {
                if (setting.GetCategory() == _categoryKey)
                    result.Add(setting);
            }
            return result;
        }

        public virtual void OnCreate(){
            Debug.Log( "Component is beeing created." );
        }

        protected virtual void OnDestroy(){
            Debug.Log( "Component is beeings destroyed." );

            // Index 0 is used each time because each Destroy calls its owner's RemoveSettings,
            // which shrinks this list when this component is the owner.
            for( int i = ExistingSettings.Count - 1; i >= 0; i -- )
                ExistingSettings[0].Destroy();
        }

        public void Init(){

            subscriptor += ( TData i ) => Objects.Add( i );
            unsubscriptor += ( TData i ) => Objects.Remove( i );

            // With no ComponentUpdate attribute, records are tracked only in Objects and OnInit is
            // not reached.
            var events = GetType().GetCustomAttributes( typeof( ComponentUpdate ), true );
            if( events.Length == 0 ) return;

            ComponentUpdate comp = (ComponentUpdate)events[0];

            // Flags are tested bitwise, so one attribute can ask for both frame and second
            // updates.
            if( ( comp.events & UpdateEvent.Frame ) > 0 )
            {
                subscriptor += ( TData i ) => listUpdateFrame.Add( i );
                unsubscriptor += ( TData i ) => listUpdateFrame.Remove( i );
            }

            if( ( comp.events & UpdateEvent.Second ) > 0 )
            {
                subscriptor += ( TData i ) => listUpdateSecond.Add( i );
                unsubscriptor += ( TData i ) => listUpdateSecond.Remove( i );
            }

            OnInit();
        }

        private float timer = 0f;
        public void Update(){

            // Walks backwards so a record can unsubscribe during its own update without another
            // record being skipped.
            for( int i = listUpdateFrame.Count - 1; i>=0; i-- )
            {
                listUpdateFrame[i].UpdateFrame();
            }

            // Elapsed time builds up until it reaches one second and is then passed on whole. For
            // example, frames of 0.4, 0.4 and 0.3 s call UpdateSecond(1.1) and reset the timer to
            // zero, dropping the excess.
            timer += Time.deltaTime;
            if( timer >= 1f )
            {
                for( int i = listUpdateSecond.Count - 1; i>=0; i-- )
                    listUpdateSecond[i].UpdateSecond( timer );

                timer = 0f;
            }

            OnUpdate();
        }

        /// <summary>
        /// Updates all the components instantly
        /// </summary>
        public void ForceUpdate()
        {
            // Setting the timer to 1 makes the per-second pass run on this call, with a delta of 1
            // plus the frame's deltaTime.
            timer = 1f;
            Update();
        }

        public void Subscribe(iComponentData _data)
        {
           // The cast throws if the record is not a TData.
           if( subscriptor != null )
                subscriptor.Invoke((TData)_data);
        }

        public void Unsubscribe(iComponentData _data)
        {
            if( unsubscriptor != null )
                unsubscriptor.Invoke( ( TData )_data );
        }
        private iComponentSettings InitSettings(TSettings _settings, [CanBeNull]DatabaseEntry _data, [NotNull]Database _db, string _name, [NotNull]string _categoryKey )
        {
            // The name is the caller's prefix, then "_", then NameShort, for example "42_ANIM" for
            // entry id 42.
            _settings.Init( this, _data, _categoryKey );
            _settings.name = _name + "_" + NameShort();
            _settings.hideFlags = HideFlags.HideInHierarchy;

            Debug.Log( "Settings with name " + _settings.name + " created." );

            ExistingSettings.Add(( iComponentSettings )_settings );

            EditorTools.SetDirtySafe( this );
            EditorTools.AddObjectToAsset( _settings, _db );

            return (iComponentSettings)_settings;
        }
        private iComponentSettings MakeSettings([CanBeNull]DatabaseEntry _data, [NotNull]Database _db, string _name, [NotNull]string _categoryKey )
        {
            TSettings newsettings = (TSettings)ScriptableObject.CreateInstance( typeof( TSettings ) );
            
            InitSettings( newsettings, _data, _db, _name, _categoryKey );

            // Only entry settings, which have a non-null _data, reach this branch, so making
            // defaults does not recurse. The branch makes sure the category's defaults exist and
            // signals them through GUI.changed and OnGUIChanged.
            if( _data != null )
            {
                var defaults = GetDefaults( _categoryKey );
                UnityEngine.GUI.changed = true;
                defaults.OnGUIChanged();
            }

            return (iComponentSettings)newsettings;
        }

        public iComponentSettings MakeSettings([NotNull]DatabaseEntry _data, [NotNull]Database _db, [NotNull]string _categoryKey)
        {
            // Entry settings are named by the entry's id.
            return MakeSettings( _data, _db, _data.id.ToString(), _categoryKey );
        }
        public iComponentSettings DuplicateSettings([NotNull]iComponentSettings _settings, [NotNull] DatabaseEntry _entry)
        {
            // Builds new settings for _entry in the entry's own database and category.
            return MakeSettings( _entry, _entry.Owner, _entry.GetCategoryKey() );
        }

        public void RemoveSettings(iComponentSettings _settings)
        {
            ExistingSettings.Remove( _settings );
            EditorTools.SetDirtySafe( this );
        }
        public iComponentData MakeData(EntityBase _entity)
        {
            // The new record's Init registers it with this component through Subscribe.
            TData data = new TData();
            data.Init( _entity, this );
            return (iComponentData)data;
        }

        #endregion

        #endregion

    }
}
