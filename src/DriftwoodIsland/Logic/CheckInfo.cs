/*
 * Two plain value structs carry check results. CheckInfo holds a trigger flag, a progress value
 * and a random value. RangeCheck holds a flag, a target and three floats named less, more and
 * equal.
 */
namespace DriftwoodIsland.Logic
{
    public struct CheckInfo
    {
        public bool canTrigger;
        public float progress;
        public float random;

        public override string ToString()
        {
            // Builds a multi-line debug string: a bracketed header, then one "name: value" line
            // per listed field.
            string s = "[CheckInfo]\n";
            s += string.Format("canTrigger: {0}\n", canTrigger);
            s += string.Format("progress: {0}\n", progress);
            return s;
        }
    }
    public struct RangeCheck
    {
        public bool check;
        public float target;

        public float less;
        public float more;
        public float equal;

        public override string ToString()
        {
            // Same layout as CheckInfo, with every field of RangeCheck listed.
            string s = "[RangeCheck]\n";
            s += string.Format("check: {0}\n", check);
            s += string.Format("target: {0}\n", target);
            s += string.Format("less: {0}\n", less);
            s += string.Format("more: {0}\n", more);
            s += string.Format("equal: {0}\n", equal);
            return s;
        }
    }
}
