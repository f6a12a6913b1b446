/*
 * Pairs a BitmapImageCache key with what the image came from. A base type holds only the key, and
 * two subclasses each add one value: a URI string or an FxImageType. Each subclass constructor
 * hands the key to the base constructor, which stores it through the Key property, and then stores
 * its own value through its own property.
 */
namespace PRIRORA.GUIUtils.Images
{
    public class CachedImage
    {
        #region Properties
        private BitmapImageCache.ImageDataCacheKey imageKey;
        public BitmapImageCache.ImageDataCacheKey Key { get { return imageKey; } set { imageKey = value; } }
        #endregion

        #region Constructors
        /// <summary>
        /// The key is stored as given, with no validation, and can be replaced later through the
        /// public setter.
        /// </summary>
        public CachedImage(BitmapImageCache.ImageDataCacheKey key)
        {
            Key = key;
        }
        #endregion
    }

    public class UriCachedImage : CachedImage
    {
        #region Properties
        private string imageUri;
        public string Uri { get { return imageUri; } set { imageUri = value; } }
        #endregion

        #region Constructors
        /// <summary>
        /// The uri string is kept as is, without parsing or checking, so any value, including null,
        /// is accepted.
        /// </summary>
        public UriCachedImage(BitmapImageCache.ImageDataCacheKey key, string uri)
            : base(key)
        {
            Uri = uri;
        }
        #endregion
    }

    public class FxCachedImage : CachedImage
    {
        #region Properties
        private BitmapImageCache.FxImageType imageFxType;
        public BitmapImageCache.FxImageType FxImageType { get { return imageFxType; } set { imageFxType = value; } }        
        #endregion
    
        #region Constructors
        public FxCachedImage(BitmapImageCache.ImageDataCacheKey key, BitmapImageCache.FxImageType fxImageType)
            : base(key)
        {
            FxImageType = fxImageType;
        }
        #endregion
    }
}
