/*
 * Compares two objects of the same runtime type property by property through reflection and
 * returns one ChangeLog for each property whose value differs. ChangeLogService is built with a
 * user id, and that id goes into every record's UpdatedBy. The two marker attributes steer the
 * comparison. The property with LoggingPrimaryKeyAttribute supplies each record's PrimaryKey, and
 * properties with IgnoreLoggingAttribute are left out. Dates are compared by day, decimals by
 * numeric value, and everything else as text.
 */
using Ethics.HelperModules.ExtensionMethods;
using Ethics.HelperModules.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ethics.HelperModules.ChangeTracking
{
    /// <summary>
    /// One changed property: its display name, the old and new values as strings, the key read from
    /// the old object, and the user id of the service that found the change.
    /// </summary>
    public class ChangeLog
    {
        public string PropertyName { get; set; }
        public long PrimaryKey { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public int? UpdatedBy { get; set; }
    }
    /// <summary>
    /// Marks a property that GetChanges skips. It is checked on the new object's properties, which
    /// match the old object's properties because both objects share one type.
    /// </summary>
    public class IgnoreLoggingAttribute : Attribute
    {
          public IgnoreLoggingAttribute() { }
    }
    /// <summary>
    /// Marks the property whose value on the old object becomes PrimaryKey. Only the first marked
    /// property is read, and its value is converted to a long.
    /// </summary>
    public class LoggingPrimaryKeyAttribute : Attribute
    {
        public LoggingPrimaryKeyAttribute() { }
    }

    public class ChangeLogService
    {
        private int _userId = 0;
        public ChangeLogService(int UserId)
        {
            _userId = UserId;
        }
        /// <summary>
        /// Returns an empty list when the runtime types differ. A null argument throws before any
        /// comparison. A type with no LoggingPrimaryKeyAttribute property also throws, because
        /// First() runs outside the try block.
        /// </summary>
        public List<ChangeLog> GetChanges(object oldEntry, object newEntry)
        {
            List<ChangeLog> changes = new List<ChangeLog>();
            Type oldType = oldEntry.GetType();
            Type newType = newEntry.GetType();

            if (oldType != newType) return changes;

            var oldProperties = oldType.GetProperties();
            var newProperties = newType.GetProperties();
            var oldPropertyId = oldProperties.Where(x => Attribute.IsDefined(x, typeof(LoggingPrimaryKeyAttribute))).First().GetValue(oldEntry);

            foreach (var oldProperty in oldProperties)
            {
                var newProperty = newProperties.Where(x => !Attribute.IsDefined(x, typeof(IgnoreLoggingAttribute)) && x.Name == oldProperty.Name && x.PropertyType == oldProperty.PropertyType).FirstOrDefault();

                if (newProperty == null) continue;
                try
                {
                    string oldVal = "";
                    string newVal = "";
                    // DateTime? is unwrapped here, so both DateTime and DateTime? are cut to their
                    // date part. A move from 09:00 to 17:00 on the same day gives equal strings
                    // and no record. A null value stays as the empty string.
                    if ((Nullable.GetUnderlyingType(oldProperty.PropertyType) ?? oldProperty.PropertyType) == typeof(DateTime))
                    {
                        if (oldProperty.GetValue(oldEntry)!=null)
                        {
                            DateTime result= Convert.ToDateTime(oldProperty.GetValue(oldEntry));
                            result=result.Date;
                            oldVal = result.ToString();
                        }


                        if (newProperty != null && newProperty.GetValue(newEntry) != null)
                        {
                            DateTime result = Convert.ToDateTime(newProperty.GetValue(newEntry));
                            result = result.Date;
                            newVal = result.ToString();
                        }
                    }

                    else if (oldProperty.PropertyType.FullName.IndexOf("Decimal") != -1 || oldProperty.GetType()==typeof( decimal))
                    {
                        // This branch matches decimal and decimal? alike, because the nullable
                        // type's full name contains System.Decimal. Null counts as 0 and the
                        // values are compared numerically. So 1.50 against 1.5, or null against 0,
                        // leaves both strings empty and produces no record.
                        decimal old=0;
                        decimal newValue=0;
                        if (oldProperty.GetValue(oldEntry) != null)
                            old = Convert.ToDecimal(oldProperty.GetValue(oldEntry));

                        if (newProperty!=null &&   newProperty.GetValue(newEntry)!=null)
                        {
                            newValue= Convert.ToDecimal(newProperty.GetValue(newEntry));
                        }

                        if (old != newValue)
                        {
                            oldVal = Convert.ToString(old);
                            newVal = Convert.ToString(newValue);
                        }
                    }
                    else
                    {
                        // All other types are compared through Convert.ToString, which turns null
                        // into an empty string.
                        oldVal = Convert.ToString(oldProperty.GetValue(oldEntry));
                        newVal = Convert.ToString(newProperty.GetValue(newEntry));
                    }


                    if (newProperty != null && oldVal != newVal)
                    { 
                        //get display name
                        string display = newProperty.Name;
                        var attrQry = newProperty.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), false);
                        if (attrQry.Length > 0)
                            display = (attrQry[0] as System.ComponentModel.DisplayNameAttribute).DisplayName;

                        // The record stores the raw values, not the truncated or numeric forms
                        // compared above, so a date change shows its full timestamp.
                        changes.Add(new ChangeLog()
                        {
                            PrimaryKey = Convert.ToInt64(oldPropertyId),
                            PropertyName = display,
                            OldValue = Convert.ToString(oldProperty.GetValue(oldEntry)),
                            NewValue = Convert.ToString(newProperty.GetValue(newEntry)),
                            UpdatedBy = _userId
                        });
                    }
                }
                catch (Exception)
                {
                    // A failure on one property is logged and the loop moves on to the next
                    // property, so it drops only that property's record.
                    Logger.Log("error in: " + oldProperty.ToSerialize(), LogType.Error);
                    Logger.Log("error in: " + newProperty.ToSerialize(), LogType.Error);
                }
            }
            return changes;
        }
    }
}
