/*
 * Exposes a dictionary that maps SettingsItem to value as a set of dynamic properties that a
 * property grid can edit, through ICustomTypeDescriptor. The dictionary constructor builds one
 * SettingsItemDescriptor per key, and both GetProperties overloads return that collection. Each
 * descriptor reads and writes the caller's own dictionary instance, not a copy. A write marks the
 * holder dirty and raises DirtyChanged; the only call to SetDirty passes true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Brarovo.Data;

namespace Brarovo.UI
{
    /// <summary>
    /// ExpandableObjectConverter lets a property of this type be expanded in a grid to show the
    /// settings beneath it.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    class SettingsHolder : Component, ICustomTypeDescriptor
    {
        /// <summary>
        /// Maps one SettingsItem to a property. Name, description, category, display name and type
        /// all come from the item, and the value is looked up in the owning holder's dictionary.
        /// </summary>
        internal sealed class SettingsItemDescriptor : PropertyDescriptor
        {
            SettingsHolder m_sh;
            SettingsItem m_item;

            public SettingsItemDescriptor(SettingsHolder sh, SettingsItem item)
                : base(item.Name, null)
            {
                m_sh = sh;
                m_item = item;
            }

            public override string Description
            {
                get
                {
                    return m_item.Description;
                }
            }

            protected override Attribute[] AttributeArray
            {
                get
                {
                    // Password items return only the masking attribute, which replaces the base
                    // attributes rather than adding to it, so the grid hides the typed text.
                    if (m_item.Type == SettingsItemType.Password)
                    {
                        return new Attribute[] { new PasswordPropertyTextAttribute(true) };
                    }

                    return base.AttributeArray;
                }
            }

            public override string Category
            {
                get
                {
                    return m_item.CategoryName;
                }
            }

            public override string DisplayName
            {
                get
                {
                    return m_item.FriendlyName;
                }
            }

            public override Type ComponentType
            {
                get
                {
                    return typeof(SettingsHolder);
                }
            }

            public override bool IsReadOnly
            {
                get
                {
                    return false;
                }
            }

            public override Type PropertyType
            {
                get
                {
                    Type type;
                    // Password and String both edit as string. Any other item type falls to
                    // object, which the grid cannot edit as text.
                    switch (m_item.Type)
                    {
                        case SettingsItemType.Int:
                            type = typeof(int);
                            break;
                        case SettingsItemType.String:
                            type = typeof(string);
                            break;
                        case SettingsItemType.Password:
                            type = typeof(string);
                            break;
                        default:
                            type = typeof(object);
                            break;
                    }

                    return type;
                }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                // The component argument is ignored and the holder captured at construction is
                // used. The indexer throws if the item has been removed from the dictionary since
                // construction.
                return m_sh.m_settings[m_item];
            }

            public override void ResetValue(object component)
            {
                // Null is stored instead of removing the key, so later GetValue calls still find
                // the item. CanResetValue returns false, so a grid does not offer this action.
                m_sh.m_settings[m_item] = null;
            }

            public override void SetValue(object component, object value)
            {
                // The flag is raised on every write, even when the new value equals the old one.
                m_sh.m_settings[m_item] = value;
                m_sh.SetDirty(true);
            }

            public override bool ShouldSerializeValue(object component)
            {
                // Returning false means no value is shown as changed from a default, and none is
                // written by designer serialization.
                return false;
            }
        }

        bool m_dirty;
        public event EventHandler DirtyChanged;

        public SettingsHolder()
        {
            // Left alone, this gives an empty property collection and a null dictionary, so no
            // properties are exposed.
            m_collection = new PropertyDescriptorCollection(null);
        }

        public SettingsHolder(Dictionary<SettingsItem, object> settings)
            : this()
        {
            m_settings = settings;
            // Property order follows the dictionary's key enumeration order.
            foreach (SettingsItem item in settings.Keys)
            {
                SettingsItemDescriptor i = new SettingsItemDescriptor(this, item);
                m_collection.Add(i);
            }
        }

        public bool IsDirty
        {
            get
            {
                return m_dirty;
            }
        }

        private void SetDirty(bool dirty)
        {
            m_dirty = dirty;
            OnDirtyChanged();
        }

        protected virtual void OnDirtyChanged()
        {
            if (DirtyChanged != null)
            {
                DirtyChanged(this, new EventArgs());
            }
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            // The remaining descriptor members return null or empty collections, so the holder
            // reports no attributes, name, converter, editor or events of its own.
            return new AttributeCollection(null);
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return null;
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return null;
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return null;
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return null;
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return null;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return new EventDescriptorCollection(null);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return new EventDescriptorCollection(null);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return m_collection;
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, so every setting is returned whatever the grid asks
            // for.
            return m_collection;
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // The grid therefore passes this holder as the component to each descriptor.
            return this;
        }

        /// <summary>
        /// Holds the caller's dictionary by reference, so edits made here are visible to whoever
        /// passed it in.
        /// </summary>
        Dictionary<SettingsItem, object> m_settings;
        PropertyDescriptorCollection m_collection;
    }
}
