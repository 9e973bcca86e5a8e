using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Quavarex.Tests
{
    /// <summary>What the test classes share to reach into the program's windows as the window system does.</summary>
    internal static class TestUi
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>A field of a window or control, public or not, declared by its class or a base class.</summary>
        public static T Field<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Members);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        /// <summary>Raises one of a control's On... event methods (OnClick, OnKeyDown, OnDragDrop, ...), as the window system does.</summary>
        public static void Raise(Control control, string onEvent, EventArgs args) =>
            typeof(Control).GetMethod(onEvent, Members).Invoke(control, new object[] { args });

        /// <summary>A control's controls and theirs, all the way down.</summary>
        public static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.OfType<Control>().SelectMany(child => new[] { child }.Concat(AllControls(child)));

        /// <summary>The value a request carries under a key, as GameActions writes it.</summary>
        public static string Pair(string key, string value) => "\"" + key + "\":\"" + value + "\"";
    }
}
