/*
 * Gives derived classes a ToString that lists their public fields by reflection, returning a fixed
 * message if anything throws.
 */
using System;
using System.Text;
using System.Reflection;

namespace Pegasus.Reflection {
    [Serializable]
    public class DisplayableObject {
        public DisplayableObject() {
        }
        public override string ToString() {
            try {
                StringBuilder sb = new StringBuilder();
                Type t = this.GetType();
                FieldInfo[] fields = t.GetFields();
                foreach (FieldInfo fi in fields) {
                    // A field Count holding 3 yields "Count:3", a newline, then a comma.
                    sb.AppendFormat("{0}:{1}{2},", fi.Name, fi.GetValue(this), Environment.NewLine);
                }
                return sb.ToString();
            } catch {
                return "unable to ToString object";
            }
        }
    }
}
