/*
 * Placement modes for a field. Each member has an explicit number, so its value stays fixed if
 * members are reordered, and Normal, at 0, is also the default of the type.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum FieldAttachmentBehaviour
    {
        Normal = 0, // Normales Feld
        WindowSized = 1, // Fenstergröße -> Container belegt gesamten Platz + Scrollbars
        RechtsMitAbstand = 2, // rechts mit Abstand -> oben rechts, mit Abstand des letzten Felds
        RechtsOhneAbstand = 3, // rechts ohne Abstand -> oben rechts, ohne Abstand des letzten Felds
        UntenMitTextwechselUeberschrift = 4, // unten mit -> Feld wird an die unterste Position gesetzt bzw. erst nach Texttausch (Screen_skip)
        UntenOhneTextwechselUeberschrift = 5, // unten ohne -> Feld wird sofort unten platziert unabhängig vom Texttausch (Screen_skip)
    }
}
