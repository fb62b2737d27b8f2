/*
 * Enumerates four document editor values, with None first at default zero.
 */
using UnityEngine;
using static UpdateJson;
using Newtonsoft.Json;

public enum AvailableDocumentEditor
{
    None,
    MicrosoftWord,
    OneNote,
    GoogleDocs
}
