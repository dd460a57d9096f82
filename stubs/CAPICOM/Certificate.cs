// Stand-in for the interop assembly of CAPICOM, Microsoft's Windows-only COM library for
// certificates, which no package serves. It declares only the Certificate interface that the
// crypto manager's certificate calls take as a parameter; nothing here calls any of its members,
// so it has none. On Windows the real interop assembly of CAPICOM takes its place.
namespace CAPICOM
{
    public interface Certificate
    {
    }
}
