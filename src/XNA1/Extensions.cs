using System.Collections.Generic;
using System.Linq;

namespace XNA1
{
    public static class Extensions
    {
        //deep copy of memory, so that recalculating the copy leaves the original profiles unchanged
        public static List<List<Scanner3D.ScanPoint>> Clone(List<List<Scanner3D.ScanPoint>> memory)
        {
            return memory.Select(profile => profile.Select(point => (Scanner3D.ScanPoint)point.Clone()).ToList()).ToList();
        }
    }
}
