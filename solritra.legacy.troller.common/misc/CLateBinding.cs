/*
 * Wraps one object and reaches its properties and methods by name through Type.InvokeMember, which
 * also dispatches late-bound calls to COM objects. The getters and InvokeMethod funnel into
 * GetProperty or GetMethod, which return null on a null target or on any exception. The typed
 * helpers then turn a null or unparsable result into an empty string, false or 0, so a caller
 * cannot tell a failure from a real default. releaseComObject releases the wrapped COM object and
 * forces a full collection, after which calls on it fail and therefore return those defaults.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace solritra.legacy.troller.common.misc
{
    public class CLateBinding
    {

        /// <summary>
        /// The target of every call, set only by the constructor; when it is null, the accessors
        /// return null or their default and do not throw.
        /// </summary>
        private object oLocalInterface = null;

        public CLateBinding(object LocalInterface)
        {
            
            oLocalInterface = LocalInterface;
        }

        #region COM Call management

        public int releaseComObject()
        {
            // A result of -1 means the target is not a COM object, -2 means the release threw, and
            // any other value is the remaining reference count; a wrapper held once returns 0.
            int objectCount = -1;
            try
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(oLocalInterface))
                {
                    objectCount = System.Runtime.InteropServices.Marshal.ReleaseComObject(oLocalInterface);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("exception releasing comObject: " + e.Message);
                objectCount = -2;
            }
            finally
            {
                // Runs on every path, including a non-COM target, and blocks the caller for a full
                // collection and for any pending finalizers.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }

            return objectCount;
        }
        #endregion

        #region Generic Get Property Methods
        public object GetProperty(string name)
        {
            try
            {
                if (oLocalInterface == null) { return null; }
                // A missing member or a getter that throws ends in the catch and yields null.
                return oLocalInterface.GetType().InvokeMember(name, BindingFlags.GetProperty, null, oLocalInterface, null);
            }
            catch { return null; }
        }

        public object GetProperty(string name, object argument)
        {
            try
            {
                if (oLocalInterface == null) { return null; }
                object[] arguments = { argument };
                return oLocalInterface.GetType().InvokeMember(name, BindingFlags.GetProperty, null, oLocalInterface, arguments);
            }
            catch { return null; }
        }

        public object GetProperty(string name, object[] arguments)
        {
            try
            {
                if (oLocalInterface == null) { return null; }
                return oLocalInterface.GetType().InvokeMember(name, BindingFlags.GetProperty, null, oLocalInterface, arguments);
            }
            catch { return null; }
        }
        #endregion

        #region Generic Set Property Methods
        public void SetProperty(string name, object argument)
        {
            try
            {
                if (oLocalInterface == null) { return; }
                object[] arguments = { argument };
                // Exceptions are swallowed, so a misspelled name or a rejected value gives the
                // caller no sign.
                oLocalInterface.GetType().InvokeMember(name, BindingFlags.SetProperty, null, oLocalInterface, arguments);
            }
            catch { }
        }
        #endregion

        #region Generic Invoke Methods

        private object InvokeMember(string name)
        {


            try
            {
                if (oLocalInterface == null) { return null; }
                return oLocalInterface.GetType().InvokeMember(name, BindingFlags.InvokeMethod, null, oLocalInterface, null);
            }
            catch { return null; }
        }

        public void InvokeMethod(string name)
        {
            // The call's result is discarded; use GetMethod or a typed getter to read it.
            GetMethod(name);
        }

        public void InvokeMethod(string name, object argument)
        {
            GetMethod(name, argument);
        }

        public void InvokeMethod(string name, object[] arguments)
        {
            GetMethod(name, arguments);
        }

        public object GetMethod(string name)
        {
            // The null literal binds to the object[] overload, so the method is invoked with no
            // arguments; GetMethod(name, (object)null) instead passes one null argument.
            return GetMethod(name, null);
        }

        public object GetMethod(string name, object argument)
        {
            object[] arguments = { argument };
            return GetMethod(name, arguments);
        }

        public object GetMethod(string name, object[] arguments)
        {
            try
            {
                if (oLocalInterface == null) { return null; }

                System.Type localInterfaceType = oLocalInterface.GetType();

                if (localInterfaceType == null)
                {
                    return null;
                }

                // InvokeMember chooses among overloads by argument count and types; null is
                // returned for a missing method, for one that throws and for a void or null result
                // alike.
                return localInterfaceType.InvokeMember(name, BindingFlags.InvokeMethod, null, oLocalInterface, arguments);

            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetStringMethod(string name)
        {
            // A null result makes ToString throw, and the catch turns that into an empty string,
            // the same outcome the array overload reaches by testing for null.
            try { return GetMethod(name).ToString(); }
            catch { return string.Empty; }
        }

        public string GetStringMethod(string name, object argument)
        {
            try { return GetMethod(name, argument).ToString(); }
            catch { return string.Empty; }
        }

        public string GetStringMethod(string name, object[] arguments)
        {
            try { object result = GetMethod(name, arguments); if (result == null) { return string.Empty; } else { return result.ToString(); } }
            catch { return string.Empty; }
        }

        public bool GetBooleanMethod(string name)
        {
            // bool.Parse accepts only True or False, in any case and with surrounding spaces; a
            // result of "1" or null gives false, just as a real false does.
            try { return bool.Parse(GetMethod(name).ToString()); }
            catch { return false; }
        }

        public bool GetBooleanMethod(string name, object argument)
        {
            try { return bool.Parse(GetMethod(name, argument).ToString()); }
            catch { return false; }
        }

        public bool GetBooleanMethod(string name, object[] arguments)
        {
            try { return bool.Parse(GetMethod(name, arguments).ToString()); }
            catch { return false; }
        }

        public bool GetBooleanMethodByReference(string name, ref object argument)
        {
            object[] arguments = { argument };
            // InvokeMember writes by-reference outputs back into the arguments array, and the
            // finally copies slot 0 back to the caller even when the call or the parse fails.
            try { return bool.Parse(GetMethod(name, arguments).ToString()); }
            catch { return false; }
            finally { argument = arguments[0]; }
        }

        public int GetIntegerMethod(string name)
        {
            // A result of "42" gives 42, while a fractional value, a value outside the int range
            // or null gives 0.
            try { return int.Parse(GetMethod(name).ToString()); }
            catch { return 0; }
        }

        public int GetIntegerMethod(string name, object argument)
        {
            try { return int.Parse(GetMethod(name, argument).ToString()); }
            catch { return 0; }
        }

        public int GetIntegerMethod(string name, object[] arguments)
        {
            try { return int.Parse(GetMethod(name, arguments).ToString()); }
            catch { return 0; }
        }

        public short GetShortMethod(string name)
        {
            // short.Parse overflows above 32767, so a result of 40000 returns 0 here but parses in
            // the long variants.
            try { return short.Parse(GetMethod(name).ToString()); }
            catch { return 0; }
        }

        public short GetShortMethod(string name, object argument)
        {
            try { return short.Parse(GetMethod(name, argument).ToString()); }
            catch { return 0; }
        }

        public short GetShortMethod(string name, object[] arguments)
        {
            try { return short.Parse(GetMethod(name, arguments).ToString()); }
            catch { return 0; }
        }

        public long GetLongMethod(string name)
        {
            try { return long.Parse(GetMethod(name).ToString()); }
            catch { return 0; }
        }

        public long GetLongMethod(string name, object argument)
        {
            try { return long.Parse(GetMethod(name, argument).ToString()); }
            catch { return 0; }
        }

        public long GetLongMethod(string name, object[] arguments)
        {
            try { return long.Parse(GetMethod(name, arguments).ToString()); }
            catch { return 0; }
        }
        #endregion

        #region Generic Property Accessors
        public bool GetBooleanProperty(string name)
        {
            // Property counterparts of the method getters, with the same defaults of false, an
            // empty string and 0 for failure or unparsable text.
            try { return bool.Parse(GetProperty(name).ToString()); }
            catch { return false; }
        }

        public string GetStringProperty(string name)
        {
            try { object result = GetProperty(name); if (result == null) { return string.Empty; } else { return GetProperty(name).ToString(); } }
            catch { return string.Empty; }
        }

        public int GetIntegerProperty(string name)
        {
            try { return int.Parse(GetProperty(name).ToString()); }
            catch { return 0; }
        }

        public short GetShortProperty(string name)
        {
            try { return short.Parse(GetProperty(name).ToString()); }
            catch { return 0; }
        }

        public long GetLongProperty(string name)
        {
            try { return long.Parse(GetProperty(name).ToString()); }
            catch { return 0; }
        }

        #endregion

        public object GetUnderlyingObject()
        {
            // Returns the very reference the wrapper uses, so releasing it elsewhere also affects
            // calls made through this wrapper.
            return oLocalInterface;
        }


        #region Untyped methods for indexed properties people

        public object GetObjectMethod(string name)
        {
            // Returns the raw result with no conversion; null stands for failure as well as for a
            // null or void result.
            try { return GetMethod(name); }
            catch { return null; }
        }

        public object GetObjectMethod(string name, object argument)
        {
            try { return GetMethod(name, argument); }
            catch { return null; }
        }

        public object GetObjectMethod(string name, object[] arguments)
        {
            try { return GetMethod(name, arguments); }
            catch { return null; }
        }

        #endregion


    }
}
