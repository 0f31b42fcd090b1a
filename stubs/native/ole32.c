/*
 * Stand-in for ole32.dll's CoCreateInstance, serving the one COM class Form1 asks for: the
 * Windows CE imaging factory (CLSID_ImagingFactory). Images are loaded, scaled and drawn by
 * Debian's libgdiplus, the library behind Mono's System.Drawing. Under Mono the HDC of a
 * Graphics is libgdiplus's GpGraphics, so IImage::Draw draws straight onto it.
 * Only the vtable slots up to the last one Form1 calls exist; the others return E_NOTIMPL.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_FAIL ((HRESULT)0x80004005)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)

#define PixelFormat32bppARGB 0x0026200A

typedef struct
{
    uint32_t Data1;
    uint16_t Data2;
    uint16_t Data3;
    uint8_t Data4[8];
} GUID;

/* libgdiplus, as Mono's System.Drawing calls it. */
typedef void GpImage;
typedef void GpGraphics;
extern int GdipLoadImageFromFile(const WCHAR *filename, GpImage **image);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, uint8_t *scan0,
                                     GpImage **bitmap);
extern int GdipGetImageGraphicsContext(GpImage *image, GpGraphics **graphics);
extern int GdipDrawImageRectI(GpGraphics *graphics, GpImage *image, int x, int y, int width,
                              int height);
extern int GdipDeleteGraphics(GpGraphics *graphics);
extern int GdipDisposeImage(GpImage *image);

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IImagingFactory = { 0x327ABDA7, 0x072B, 0x11D3, { 0x9D, 0x7B, 0, 0, 0xF8, 0x1E, 0xF3, 0x2E } };
static const GUID CLSID_ImagingFactory = { 0x327ABDA8, 0x072B, 0x11D3, { 0x9D, 0x7B, 0, 0, 0xF8, 0x1E, 0xF3, 0x2E } };
static const GUID IID_IImage = { 0x327ABDA9, 0x072B, 0x11D3, { 0x9D, 0x7B, 0, 0, 0xF8, 0x1E, 0xF3, 0x2E } };
static const GUID IID_IBitmapImage = { 0x327ABDAA, 0x072B, 0x11D3, { 0x9D, 0x7B, 0, 0, 0xF8, 0x1E, 0xF3, 0x2E } };

static int isGuid(const GUID *a, const GUID *b)
{
    return memcmp(a, b, sizeof(GUID)) == 0;
}

static HRESULT notImplemented(void *self)
{
    return E_NOTIMPL;
}

/* One object of either class: a vtable pointer first, as COM lays it out. */
typedef struct
{
    void **vtable;
    uint32_t refs;
    GpImage *image;
} Object;

static uint32_t addRef(Object *self)
{
    return __atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t release(Object *self)
{
    uint32_t refs = __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
    if (refs == 0)
    {
        if (self->image)
            GdipDisposeImage(self->image);
        free(self);
    }
    return refs;
}

static HRESULT answer(Object *self, int known, void **out)
{
    if (out == NULL)
        return E_POINTER;
    if (!known)
    {
        *out = NULL;
        return E_NOINTERFACE;
    }
    addRef(self);
    *out = self;
    return S_OK;
}

/* An image answers both IImage and IBitmapImage: no IBitmapImage member is called. */
static HRESULT imageQueryInterface(Object *self, const GUID *iid, void **out)
{
    return answer(self, isGuid(iid, &IID_IUnknown) || isGuid(iid, &IID_IImage) ||
                        isGuid(iid, &IID_IBitmapImage), out);
}

typedef struct
{
    int32_t left, top, right, bottom;
} RECT;

static HRESULT imageDraw(Object *self, GpGraphics *hdc, const RECT *dst, const RECT *src)
{
    if (hdc == NULL || dst == NULL)
        return E_POINTER;
    return GdipDrawImageRectI(hdc, self->image, dst->left, dst->top, dst->right - dst->left,
                              dst->bottom - dst->top) == 0 ? S_OK : E_FAIL;
}

static void *imageVtable[] = {
    imageQueryInterface, addRef, release,
    notImplemented, /* GetPhysicalDimension */
    notImplemented, /* GetImageInfo */
    notImplemented, /* SetImageFlags */
    imageDraw
};

static HRESULT newImage(GpImage *image, void **out)
{
    Object *object = calloc(1, sizeof(Object));
    if (object == NULL)
    {
        GdipDisposeImage(image);
        return E_OUTOFMEMORY;
    }
    object->vtable = imageVtable;
    object->refs = 1;
    object->image = image;
    *out = object;
    return S_OK;
}

static HRESULT factoryQueryInterface(Object *self, const GUID *iid, void **out)
{
    return answer(self, isGuid(iid, &IID_IUnknown) || isGuid(iid, &IID_IImagingFactory), out);
}

static HRESULT createImageFromFile(Object *self, const WCHAR *filename, void **image)
{
    WCHAR path[4096];
    GpImage *loaded;
    size_t i;
    if (filename == NULL || image == NULL)
        return E_POINTER;
    *image = NULL;
    /* Windows CE paths use '\'. */
    for (i = 0; i + 1 < sizeof(path) / sizeof(WCHAR) && filename[i]; i++)
        path[i] = filename[i] == '\\' ? '/' : filename[i];
    path[i] = 0;
    if (GdipLoadImageFromFile(path, &loaded) != 0)
        return E_FAIL;
    return newImage(loaded, image);
}

/* A width x height 32bpp ARGB copy of the image, scaled to fit. */
static HRESULT createBitmapFromImage(Object *self, Object *source, uint32_t width, uint32_t height,
                                     int32_t format, int32_t hints, void **bitmap)
{
    GpImage *copy;
    GpGraphics *graphics;
    int status;
    if (source == NULL || bitmap == NULL)
        return E_POINTER;
    *bitmap = NULL;
    if (GdipCreateBitmapFromScan0(width, height, 0, PixelFormat32bppARGB, NULL, &copy) != 0)
        return E_FAIL;
    status = GdipGetImageGraphicsContext(copy, &graphics);
    if (status == 0)
    {
        status = GdipDrawImageRectI(graphics, source->image, 0, 0, width, height);
        GdipDeleteGraphics(graphics);
    }
    if (status != 0)
    {
        GdipDisposeImage(copy);
        return E_FAIL;
    }
    return newImage(copy, bitmap);
}

static void *factoryVtable[] = {
    factoryQueryInterface, addRef, release,
    notImplemented, /* CreateImageFromStream */
    createImageFromFile,
    notImplemented, /* CreateImageFromBuffer */
    notImplemented, /* CreateNewBitmap */
    createBitmapFromImage
};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid,
                         void **out)
{
    Object *factory;
    HRESULT result;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if (!isGuid(clsid, &CLSID_ImagingFactory))
        return REGDB_E_CLASSNOTREG;
    factory = calloc(1, sizeof(Object));
    if (factory == NULL)
        return E_OUTOFMEMORY;
    factory->vtable = factoryVtable;
    factory->refs = 1;
    result = factoryQueryInterface(factory, iid, out);
    release(factory);
    return result;
}
