// Stand-in of the resource ids Android's build generates for the app (Resource.Drawable), for the
// AppCompat drawable the tracking service's notification uses.
public static class Resource
{
    public static class Drawable
    {
        public const int abc_ab_share_pack_mtrl_alpha = 0x7F080001;
    }
}
