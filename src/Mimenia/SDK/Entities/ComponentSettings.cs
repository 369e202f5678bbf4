/*
 * Base for component settings assets. Each knows its owning component, its optional DatabaseEntry
 * (null for defaults) and a category key. Init fills these in, GetCategory recovers a missing key
 * from the asset name, and Destroy unregisters the asset from its owner before deleting it.
 * Subclasses add editor drawing through OnDatabaseGUI and OnCategoryGUI.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    [AttributeUsage( AttributeTargets.Field )]
    class SettingCategoryGlobal : Attribute
    {
        public SettingCategoryGlobal()
        {
            
        }
    }

    public class ComponentSettingsBase : ScriptableObject, iComponentSettings
    {

        #region properties

        [SerializeField]
        private ScriptableObject owner;

        [CanBeNull]
        [SerializeField]
        private DatabaseEntry data;

        public iComponent Owner
        {
            get { return (iComponent)owner; }
            private set { owner = (ScriptableObject)value; }
        }

        public DatabaseEntry Data
        {
            get { return this.data; }
        }

        private bool? gotDrawer = null;
        public bool GotDrawer
        {
            get
            {
                if( gotDrawer == null )
                {
                    // GetMethod returns the most derived public override, so a subclass that
                    // overrides OnDatabaseGUI reports a different declaring type. The result is
                    // cached per instance.
                    gotDrawer = (GetType().GetMethod( "OnDatabaseGUI" ).DeclaringType != typeof( ComponentSettingsBase ));
                }
                return (bool)gotDrawer;
            }
        }

        [SerializeField]
        private bool gotUniqueSettings = false;

        public bool GotUniqueSettings{
            // The stored flag only counts when the subclass allows unique settings.
            get{ return gotUniqueSettings && AllowUniqueSettings; }
            set{ gotUniqueSettings = value; }
        }

        [SerializeField]
        string categoryKey;

        #endregion

        #region resources

        public virtual bool AllowUniqueSettings
        {
            get { return true; }
        }

        static readonly Dictionary<Type, FieldInfo[]> GlobalFields = new Dictionary<Type, FieldInfo[]>();

        #endregion
        #region api


        /// <summary> Basic initialization </summary>
        public void Init(iComponent _owner, DatabaseEntry _data, [NotNull] string _categoryKey )
        {
            Owner = _owner;
            this.data = _data;
            // OnInit runs before the category key is stored.
            OnInit();

            this.categoryKey = _categoryKey;

            EditorTools.SetDirtySafe( this );
        }
        public string GetCategory()
        {
            // Recovers the key from the asset name. For example, "def_Trees_ANIM" gives "Trees",
            // "def_ANIM" gives "_global", and "42_ANIM" looks up the category of entity 42. A name
            // whose first part is not an integer makes int.Parse throw.
            if (string.IsNullOrEmpty(categoryKey))
            {
                string[] key = name.Split(new char[]{ '_' });
                if (key[0] == "def")
                {
                    categoryKey = key.Length == 3 ? key[1] : "_global";
                }
                else
                {
                    int id = int.Parse(key[0]);
                    EntityData ed = EntityDatabase.instance[id];
                    categoryKey = ed.Category.ToString();
                }
            }

            return categoryKey;
        }

        public void OnGUIChanged()
        {
        }

        #endregion

        #region events

        /// <summary> Called after constructor </summary>
        protected virtual void OnInit()
        {

        }

        /// <summary> Called in database </summary>
        public virtual void OnDatabaseGUI()
        {
        }

        /// <summary> Called in entity data </summary>
        public virtual void OnCategoryGUI()
        {
        }

      #endregion

      #region HANDLE SETTINGS

        /// <summary>
        /// Dispose this settings.
        /// </summary>
        public void Destroy()
        {
            Debug.Log( "Settings with name " + name + " destroyed." );
            // Unregistering before DestroyImmediate keeps the owner from holding a destroyed
            // asset; passing true allows an asset to be destroyed.
            Owner.RemoveSettings( this );
            DestroyImmediate( this, true );
        }

        #endregion 
    }
}
