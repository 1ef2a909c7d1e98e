/*
 * Wraps a single untyped result value in ResponseObject.
 */
namespace FT.GenericBL
{
    public class GenericResponse
    {
        public object ResponseObject { get; set; }
    }
}
