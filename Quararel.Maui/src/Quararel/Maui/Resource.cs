namespace Quararel.Maui
{
    public partial class Resource : _Microsoft.Android.Resource.Designer.Resource
    {
    }
}
