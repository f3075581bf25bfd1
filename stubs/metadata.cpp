// Stand-in for the SDK's native core: the metadata database of an image and its iterators.
// The database holds the lists "tiff" (IFD0), "exif", "gps" and "capture", whose entries are
// named by tag number, and "xmp", with a sub-list a namespace prefix holding its simple elements
// as text. Paths are colon-separated: lists, then the entry ("exif:37386",
// "xmp:processing:convertconfig"). Entries keep their TIFF type, count, flags and insertion order.
#include "standin.h"
#include <regex>
#include <sstream>

namespace {
struct Iterator
{
    MetaNode* list;
    bool overLists;
    size_t position = 0;
    std::vector<MetaNode*> items() const
    {
        std::vector<MetaNode*> out;
        for (MetaNode* n : list->children)
            if (n->isList == overLists) out.push_back(n);
        return out;
    }
    MetaNode* current() const
    {
        std::vector<MetaNode*> all = items();
        return position < all.size() ? all[position] : nullptr;
    }
};

MetaNode* child(MetaNode* list, const std::string& name)
{
    for (MetaNode* n : list->children)
        if (n->name == name) return n;
    return nullptr;
}

MetaNode* add(MetaNode* list, const std::string& name, bool isList)
{
    MetaNode* n = new MetaNode();
    n->name = name;
    n->isList = isList;
    list->children.push_back(n);
    return n;
}

std::vector<std::string> split(const std::string& path)
{
    std::vector<std::string> parts;
    std::stringstream in(path);
    for (std::string part; std::getline(in, part, ':');)
        parts.push_back(part);
    return parts;
}

bool isTagList(const std::string& name)
{
    return name == "tiff" || name == "exif" || name == "gps" || name == "capture";
}

MetaDb* dbOf(Handle* handle)
{
    return handle ? (MetaDb*)handle->mHandle : nullptr;
}

MetaNode* nodeOf(Handle* handle)
{
    return handle && handle->mHandle && !((MetaNode*)handle->mHandle)->isList ? (MetaNode*)handle->mHandle : nullptr;
}

// The entry at path, creating it (and its lists) when create is set.
MetaNode* find(MetaDb* db, const char* path, bool create, std::string& error)
{
    std::vector<std::string> parts = split(path ? path : "");
    if (!db || parts.size() < 2)
    {
        error = std::string("a path names a list and an entry: ") + (path ? path : "");
        return nullptr;
    }
    if (create && isTagList(parts[0]) && (parts.size() != 2 || parts[1].find_first_not_of("0123456789") != std::string::npos || parts[1].empty()))
    {
        error = "entries of the " + parts[0] + " list are named by tag number: " + path;
        return nullptr;
    }
    MetaNode* node = &db->root;
    for (size_t i = 0; i < parts.size(); ++i)
    {
        bool last = i + 1 == parts.size();
        MetaNode* next = child(node, parts[i]);
        if (next && next->isList == last)
            next = nullptr;
        if (!next && !create)
        {
            error = std::string("no entry at ") + path;
            return nullptr;
        }
        node = next ? next : add(node, parts[i], !last);
    }
    return node;
}

std::string describe(const MetaNode& n)
{
    std::ostringstream out;
    out << n.name << " type " << n.value.type << " count " << n.value.count;
    if (n.value.type == 2) out << " \"" << std::string(n.value.data.begin(), n.value.data.end()).c_str() << "\"";
    else if (n.value.count) out << " value " << tagNumber(n.value);
    if (n.disabled) out << " (disabled)";
    return out.str();
}

void dump(const MetaNode& list, const std::string& prefix)
{
    for (const MetaNode* n : list.children)
    {
        if (n->isList) dump(*n, prefix + n->name + ":");
        else logMessage(4, prefix + describe(*n));
    }
}

std::string escape(const std::string& text)
{
    std::string out;
    for (char c : text)
        out += c == '&' ? "&amp;" : c == '<' ? "&lt;" : c == '>' ? "&gt;" : std::string(1, c);
    return out;
}

std::string unescape(std::string text)
{
    for (auto& [from, to] : std::vector<std::pair<std::string, std::string>>{{"&lt;", "<"}, {"&gt;", ">"}, {"&quot;", "\""}, {"&amp;", "&"}})
        for (size_t at; (at = text.find(from)) != std::string::npos;)
            text.replace(at, from.size(), to);
    return text;
}

template <typename T> T getScalar(Handle* handle, uint16_t type, int32_t* error)
{
    MetaNode* n = nodeOf(handle);
    *error = !n || n->value.type != type || n->value.count == 0;
    if (*error)
    {
        fail(kInvalidParameter, n ? "the entry " + n->name + " is of type " + std::to_string(n->value.type) + ", not " + std::to_string(type) : "the object is not valid");
        return T();
    }
    T v;
    memcpy(&v, n->value.data.data(), sizeof v);
    return v;
}

int getArray(Handle* handle, uint16_t type, Allocator* allocator)
{
    MetaNode* n = nodeOf(handle);
    if (!n || n->value.type != type)
    {
        return fail(kInvalidParameter, n ? "the entry " + n->name + " is of type " + std::to_string(n->value.type) + ", not " + std::to_string(type) : "the object is not valid");
    }
    size_t size = n->value.data.size() - (type == 2 && !n->value.data.empty() ? 1 : 0);
    memcpy(allocOutput(allocator, size), n->value.data.data(), size);
    return kOk;
}

int setValue(Handle* handle, uint16_t type, const void* data, uint32_t count)
{
    MetaNode* n = nodeOf(handle);
    if (!n || !n->writable || n->readOnly)
    {
        return fail(kInvalidParameter, n ? "the entry " + n->name + " cannot be changed" : "the object is not valid");
    }
    n->value.type = type;
    n->value.count = count;
    n->value.data.assign((const uint8_t*)data, (const uint8_t*)data + (size_t)typeSize(type) * count);
    return kOk;
}

int getRational(Handle* handle, uint16_t type, int32_t* nom, int32_t* denom)
{
    MetaNode* n = nodeOf(handle);
    if (!n || n->value.type != type || n->value.count == 0)
    {
        return fail(kInvalidParameter, "the entry is not a rational of type " + std::to_string(type));
    }
    memcpy(nom, n->value.data.data(), 4);
    memcpy(denom, n->value.data.data() + 4, 4);
    return kOk;
}

int beginIterator(Handle* parent, Handle* child, bool overLists)
{
    Iterator* it = parent ? (Iterator*)parent->mHandle : nullptr;
    MetaNode* list = it ? it->current() : nullptr;
    if (!list)
    {
        return fail(kInvalidParameter, "the iterator has no current list");
    }
    child->mHandle = new Iterator{list, overLists};
    return kOk;
}
}

bool isStructural(uint16_t tag)
{
    static const uint16_t kTags[] = {254, 256, 257, 258, 259, 262, 273, 277, 278, 279, 284, 317, 322, 323, 324, 325, 330, 338, 339, 700, 34665, 34853};
    for (uint16_t t : kTags)
        if (t == tag) return true;
    return false;
}

MetaNode::~MetaNode()
{
    for (MetaNode* n : children)
        delete n;
}

void parseXmp(const std::string& xmp, std::vector<std::vector<std::string>>& elements, std::map<std::string, std::string>& namespaces)
{
    std::regex ns("xmlns:(\\w+)=\"([^\"]*)\""), element("<(\\w+):(\\w+)>([^<]*)</\\1:\\2>");
    for (std::sregex_iterator m(xmp.begin(), xmp.end(), ns), end; m != end; ++m)
        namespaces[(*m)[1]] = (*m)[2];
    for (std::sregex_iterator m(xmp.begin(), xmp.end(), element), end; m != end; ++m)
        elements.push_back({(*m)[1], (*m)[2], unescape((*m)[3])});
}

std::string makeXmp(const std::vector<std::vector<std::string>>& elements, const std::map<std::string, std::string>& namespaces)
{
    if (elements.empty())
    {
        return "";
    }
    std::string out = "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"><rdf:Description";
    std::map<std::string, bool> used;
    for (const auto& e : elements)
        used[e[0]] = true;
    for (const auto& [prefix, _] : used)
    {
        auto uri = namespaces.find(prefix);
        out += " xmlns:" + prefix + "=\"" + (uri != namespaces.end() ? uri->second : "urn:standin:" + prefix) + "\"";
    }
    out += ">";
    for (const auto& e : elements)
        out += "<" + e[0] + ":" + e[1] + ">" + escape(e[2]) + "</" + e[0] + ":" + e[1] + ">";
    return out + "</rdf:Description></rdf:RDF></x:xmpmeta>";
}

Ifd ifdOf(const MetaDb& db, const std::string& list)
{
    Ifd ifd;
    for (const MetaNode* l : db.root.children)
        if (l->isList && l->name == list)
            for (const MetaNode* n : l->children)
                if (!n->isList && !n->disabled && n->value.type)
                    ifd[(uint16_t)std::stoi(n->name)] = n->value;
    return ifd;
}

std::string xmpOf(const MetaDb& db)
{
    std::vector<std::vector<std::string>> elements;
    for (const MetaNode* l : db.root.children)
        if (l->isList && l->name == "xmp")
            for (const MetaNode* space : l->children)
                for (const MetaNode* n : space->children)
                    if (!n->isList && !n->disabled && n->value.type == 2)
                        elements.push_back({space->name, n->name, std::string(n->value.data.begin(), n->value.data.end()).c_str()});
    return makeXmp(elements, db.namespaces);
}

API int CsC_Meta_CreateMetaDataBase(Handle* handle, Handle* imageHandle)
{
    RawImage* image = imageOf(imageHandle);
    if (!image) return kInvalidParameter;
    MetaDb* db = new MetaDb();
    const std::pair<const char*, const Ifd*> lists[] = {{"tiff", &image->main}, {"exif", &image->exif}, {"gps", &image->gps}, {"capture", &image->capture}};
    for (const auto& [name, ifd] : lists)
    {
        MetaNode* list = add(&db->root, name, true);
        for (const auto& [tag, value] : *ifd)
        {
            if (tag == 700) continue;
            MetaNode* n = add(list, std::to_string(tag), false);
            n->value = value;
            n->readOnly = ifd == &image->main && isStructural(tag);
        }
    }
    MetaNode* xmp = add(&db->root, "xmp", true);
    std::vector<std::vector<std::string>> elements;
    parseXmp(xmpOf(*image), elements, db->namespaces);
    for (const auto& e : elements)
    {
        MetaNode* space = child(xmp, e[0]) ? child(xmp, e[0]) : add(xmp, e[0], true);
        MetaNode* n = add(space, e[1], false);
        n->value = TiffTag{2, (uint32_t)e[2].size() + 1, std::vector<uint8_t>(e[2].c_str(), e[2].c_str() + e[2].size() + 1)};
    }
    handle->mHandle = db;
    return kOk;
}

API int CsC_Meta_ReleaseMetaDataBase(Handle* handle)
{
    return releaseHandle<MetaDb>(handle);
}

API int CsC_Meta_CreateMetaObject(Handle* handle)
{
    // An object is a view of an entry that the database owns; it starts invalid.
    handle->mHandle = nullptr;
    return kOk;
}

API int CsC_Meta_GetObject(Handle* dbHandle, Handle* object, const char* path)
{
    std::string error;
    MetaNode* n = find(dbOf(dbHandle), path, false, error);
    object->mHandle = n;
    return n ? kOk : fail(kInvalidParameter, error);
}

API int CsC_Meta_CreateObject(Handle* dbHandle, Handle* object, const char* path)
{
    std::string error;
    MetaNode* n = find(dbOf(dbHandle), path, true, error);
    object->mHandle = n;
    return n ? kOk : fail(kInvalidParameter, error);
}

API int CsC_Meta_Exist(Handle* dbHandle, const char* path)
{
    std::string error;
    MetaDb* db = dbOf(dbHandle);
    return db && find(db, path, false, error) ? 1 : 0;
}

API int CsC_Meta_CreateXmpNamespace(Handle* dbHandle, const char* name, const char* url)
{
    MetaDb* db = dbOf(dbHandle);
    if (!db || !name || !url || !std::regex_match(name, std::regex("\\w+")))
    {
        return fail(kInvalidParameter, "a namespace needs a prefix of letters and digits and a URL");
    }
    if (db->namespaces.count(name) && db->namespaces[name] != url)
    {
        return fail(kInvalidParameter, std::string("the prefix ") + name + " is taken by " + db->namespaces[name]);
    }
    db->namespaces[name] = url;
    MetaNode* xmp = child(&db->root, "xmp");
    if (!child(xmp, name)) add(xmp, name, true);
    return kOk;
}

API int CsC_Meta_Dump(Handle* dbHandle)
{
    MetaDb* db = dbOf(dbHandle);
    if (!db) return fail(kInvalidParameter, "the database is not valid");
    dump(db->root, "");
    return kOk;
}

API int CsC_MetaObject_Dump(Handle* handle)
{
    MetaNode* n = nodeOf(handle);
    if (!n) return fail(kInvalidParameter, "the object is not valid");
    logMessage(4, describe(*n));
    return kOk;
}

API int32_t CsC_MetaObject_IsReandOnly(Handle* h) { MetaNode* n = nodeOf(h); return n && n->readOnly; }
API int32_t CsC_MetaObject_IsWritable(Handle* h) { MetaNode* n = nodeOf(h); return n && n->writable; }
API int32_t CsC_MetaObject_IsDisabled(Handle* h) { MetaNode* n = nodeOf(h); return n && n->disabled; }
API int32_t CsC_MetaObject_IsModifiable(Handle* h) { MetaNode* n = nodeOf(h); return n && n->writable && !n->readOnly; }
API int CsC_MetaObject_IsValid(Handle* h) { return nodeOf(h) != nullptr; }
API uint32_t CsC_MetaObject_GetType(Handle* h) { MetaNode* n = nodeOf(h); return n ? n->value.type : 0; }
API uint32_t CsC_MetaObject_GetCount(Handle* h) { MetaNode* n = nodeOf(h); return n ? n->value.count : 0; }

API int CsC_MetaObject_SetWritable(Handle* h, int32_t state)
{
    MetaNode* n = nodeOf(h);
    if (!n || n->readOnly) return fail(kInvalidParameter, "the entry is read-only or not valid");
    n->writable = state != 0;
    return kOk;
}

API int CsC_MetaObject_SetDisabled(Handle* h, int32_t state)
{
    MetaNode* n = nodeOf(h);
    if (!n) return fail(kInvalidParameter, "the object is not valid");
    n->disabled = state != 0;
    return kOk;
}

API uint8_t CsC_MetaObject_GetUByte(Handle* h, int32_t* e) { return getScalar<uint8_t>(h, 1, e); }
API uint16_t CsC_MetaObject_GetUWord(Handle* h, int32_t* e) { return getScalar<uint16_t>(h, 3, e); }
API uint32_t CsC_MetaObject_GetULong(Handle* h, int32_t* e) { return getScalar<uint32_t>(h, 4, e); }
API int8_t CsC_MetaObject_GetSByte(Handle* h, int32_t* e) { return getScalar<int8_t>(h, 6, e); }
API int16_t CsC_MetaObject_GetSWord(Handle* h, int32_t* e) { return getScalar<int16_t>(h, 8, e); }
API int32_t CsC_MetaObject_GetSLong(Handle* h, int32_t* e) { return getScalar<int32_t>(h, 9, e); }
API float CsC_MetaObject_GetFloat(Handle* h, int32_t* e) { return getScalar<float>(h, 11, e); }
API double CsC_MetaObject_GetDouble(Handle* h, int32_t* e) { return getScalar<double>(h, 12, e); }
API int CsC_MetaObject_GetString(Handle* h, Allocator* a) { return getArray(h, 2, a); }
API int CsC_MetaObject_GetUBytes(Handle* h, Allocator* a) { return getArray(h, 1, a); }
API int CsC_MetaObject_GetUWords(Handle* h, Allocator* a) { return getArray(h, 3, a); }
API int CsC_MetaObject_GetULongs(Handle* h, Allocator* a) { return getArray(h, 4, a); }
API int CsC_MetaObject_GetSBytes(Handle* h, Allocator* a) { return getArray(h, 6, a); }
API int CsC_MetaObject_GetSWords(Handle* h, Allocator* a) { return getArray(h, 8, a); }
API int CsC_MetaObject_GetSLongs(Handle* h, Allocator* a) { return getArray(h, 9, a); }
API int CsC_MetaObject_GetFloats(Handle* h, Allocator* a) { return getArray(h, 11, a); }
API int CsC_MetaObject_GetDoubles(Handle* h, Allocator* a) { return getArray(h, 12, a); }
API int CsC_MetaObject_GetURational(Handle* h, uint32_t* n, uint32_t* d) { return getRational(h, 5, (int32_t*)n, (int32_t*)d); }
API int CsC_MetaObject_GetSRational(Handle* h, int32_t* n, int32_t* d) { return getRational(h, 10, n, d); }
API int CsC_MetaObject_SetUByte(Handle* h, uint8_t v) { return setValue(h, 1, &v, 1); }
API int CsC_MetaObject_SetUWord(Handle* h, uint16_t v) { return setValue(h, 3, &v, 1); }
API int CsC_MetaObject_SetULong(Handle* h, uint32_t v) { return setValue(h, 4, &v, 1); }
API int CsC_MetaObject_SetSByte(Handle* h, int8_t v) { return setValue(h, 6, &v, 1); }
API int CsC_MetaObject_SetSWord(Handle* h, int16_t v) { return setValue(h, 8, &v, 1); }
API int CsC_MetaObject_SetSLong(Handle* h, int32_t v) { return setValue(h, 9, &v, 1); }
API int CsC_MetaObject_SetFloat(Handle* h, float v) { return setValue(h, 11, &v, 1); }
API int CsC_MetaObject_SetDouble(Handle* h, double v) { return setValue(h, 12, &v, 1); }
API int CsC_MetaObject_SetString(Handle* h, const char* text)
{
    if (!text) return fail(kInvalidParameter, "no text to set");
    return setValue(h, 2, text, (uint32_t)strlen(text) + 1);
}
API int CsC_MetaObject_SetURational(Handle* h, uint32_t n, uint32_t d) { uint32_t v[2] = {n, d}; return setValue(h, 5, v, 1); }
API int CsC_MetaObject_SetSRational(Handle* h, int32_t n, int32_t d) { int32_t v[2] = {n, d}; return setValue(h, 10, v, 1); }
API int CsC_MetaObject_SetUBytes(Handle* h, const uint8_t* v, int32_t n) { return setValue(h, 1, v, n); }
API int CsC_MetaObject_SetUWords(Handle* h, const uint16_t* v, int32_t n) { return setValue(h, 3, v, n); }
API int CsC_MetaObject_SetULongs(Handle* h, const uint32_t* v, int32_t n) { return setValue(h, 4, v, n); }
API int CsC_MetaObject_SetSBytes(Handle* h, const int8_t* v, int32_t n) { return setValue(h, 6, v, n); }
API int CsC_MetaObject_SetSWords(Handle* h, const int16_t* v, int32_t n) { return setValue(h, 8, v, n); }
API int CsC_MetaObject_SetSLongs(Handle* h, const int32_t* v, int32_t n) { return setValue(h, 9, v, n); }
API int CsC_MetaObject_SetFloats(Handle* h, const float* v, int32_t n) { return setValue(h, 11, v, n); }
API int CsC_MetaObject_SetDoubles(Handle* h, const double* v, int32_t n) { return setValue(h, 12, v, n); }

API int CsC_Meta_GetIterator(Handle* dbHandle, Handle* iterator)
{
    MetaDb* db = dbOf(dbHandle);
    if (!db) return fail(kInvalidParameter, "the database is not valid");
    iterator->mHandle = new Iterator{&db->root, true};
    return kOk;
}

API int CsC_Meta_CreateMetaListIterator(Handle* parent, Handle* child) { return beginIterator(parent, child, true); }
API int CsC_Meta_CreateMetaDataIterator(Handle* parent, Handle* child) { return beginIterator(parent, child, false); }
API int CsC_Meta_MetaListIterator_Delete(Handle* h) { return releaseHandle<Iterator>(h); }
API int CsC_Meta_MetaDataIterator_Delete(Handle* h) { return releaseHandle<Iterator>(h); }

static Iterator* iteratorOf(Handle* h)
{
    Iterator* it = h ? (Iterator*)h->mHandle : nullptr;
    if (!it) fail(kInvalidParameter, "the iterator is not valid");
    return it;
}

static int iteratorBegin(Handle* h) { Iterator* it = iteratorOf(h); if (!it) return kInvalidParameter; it->position = 0; return kOk; }
static int iteratorIsLast(Handle* h) { Iterator* it = iteratorOf(h); return !it || !it->current(); }
static int iteratorNext(Handle* h) { Iterator* it = iteratorOf(h); if (!it) return kInvalidParameter; ++it->position; return kOk; }

static int iteratorName(Handle* h, Allocator* allocator)
{
    Iterator* it = iteratorOf(h);
    MetaNode* n = it ? it->current() : nullptr;
    if (!n) return fail(kInvalidParameter, "the iterator is at its end");
    memcpy(allocOutput(allocator, n->name.size()), n->name.data(), n->name.size());
    return kOk;
}

API int CsC_Meta_MetaListIterator_Begin(Handle* h) { return iteratorBegin(h); }
API int CsC_Meta_MetaListIterator_IsLast(Handle* h) { return iteratorIsLast(h); }
API int CsC_Meta_MetaListIterator_Next(Handle* h) { return iteratorNext(h); }
API int CsC_Meta_MetaListIterator_GetName(Handle* h, Allocator* a) { return iteratorName(h, a); }
API int CsC_Meta_MetaDataIterator_Begin(Handle* h) { return iteratorBegin(h); }
API int CsC_Meta_MetaDataIterator_IsLast(Handle* h) { return iteratorIsLast(h); }
API int CsC_Meta_MetaDataIterator_Next(Handle* h) { return iteratorNext(h); }
API int CsC_Meta_MetaDataIterator_GetName(Handle* h, Allocator* a) { return iteratorName(h, a); }

API int CsC_Meta_MetaDataIterator_GetObject(Handle* parent, Handle* object)
{
    Iterator* it = iteratorOf(parent);
    object->mHandle = it ? it->current() : nullptr;
    return object->mHandle ? kOk : fail(kInvalidParameter, "the iterator is at its end");
}
