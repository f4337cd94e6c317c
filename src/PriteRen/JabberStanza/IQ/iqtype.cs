/*
 * Two request kinds, GET and SET, as an enum with default ordering.
 */
namespace PriteRen.JabberStanza.IQ
{
    public enum iqtype
    {
        GET,
        SET,
    }
}
