/*
 * Holds an item's ID, data type and access rights as a read-only value, with a type converter and
 * UI editor attached for design-time property editing. Equality compares all three fields, and a
 * null ID prints as "[None]".
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

#endregion

namespace JalveVex.Framework.Connectivity
{
    [TypeConverter(typeof(ItemInfoTypeConverter))]
    [Editor(typeof(ItemBrowser), typeof(UITypeEditor))]
    public struct ItemInfo
    {
        private string itemID;
        private Type type;
        private AccessRights accessRights;

        /// <summary>
        /// Empty has a null ID, null DataType and AccessRights.All, so it prints as "[None]" and
        /// equals any ItemInfo built with a null ID.
        /// </summary>
        public static readonly ItemInfo Empty = new ItemInfo(null);


        public string ItemID
        {
            get { return itemID; }
        }

        public Type DataType
        {
            get { return type; }
        }

        public AccessRights AccessRights
        {
            get { return accessRights; }
        }

        public ItemInfo(string itemID, Type type, AccessRights accessRights)
        {
            this.itemID = itemID;
            this.type = type;
            this.accessRights = accessRights;
        }

        /// <summary>
        /// Only the ID is given, so DataType stays null and rights default to All.
        /// </summary>
        public ItemInfo(string itemID)
        {
            this.itemID = itemID;
            this.type = null;
            this.accessRights = AccessRights.All;
        }

        public override string ToString()
        {
            if (itemID == null)
            {
                return "[None]";
            }

            return this.itemID;
        }

        /// <summary>
        /// Null or any non-ItemInfo object gives false; otherwise the result comes from the ==
        /// operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ItemInfo))
            {
                return false;
            }

            return this == (ItemInfo)obj;
        }

        /// <summary>
        /// All three members must match, and IDs compare by string value, so two ItemInfo("A")
        /// values are equal.
        /// </summary>
        public static bool operator == (ItemInfo i1, ItemInfo i2)
        {
            return i1.AccessRights == i2.AccessRights &&
                i1.ItemID == i2.ItemID && i1.DataType == i2.DataType;
        }

        public static bool operator !=(ItemInfo i1, ItemInfo i2)
        {
            return !(i1 == i2);
        }

        public override int GetHashCode()
        {
        	return base.GetHashCode();
        }
    }
}
