/*
 * Pairs an arbitrary data object with the Context it belongs to, in two public fields.
 */
namespace Alvovio.CCS.Common.GenericData {
    public class GenericData {
        public Context DataContext;
        public object Data;

        GenericData() {}

        public GenericData(Context ctx, object data) {
            DataContext = ctx;
            Data = data;
        }
    }
}
