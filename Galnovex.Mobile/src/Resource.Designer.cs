using Android.Runtime;

namespace Galnovex.Mobile
{
    public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
    {
    }
}
