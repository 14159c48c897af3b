// Stand-in for the maker's framework (VallaLio.Seed.Adapter): object-to-object mapping, handed on to Mapster.
using Mapster;

namespace VallaLio.Seed.Adapter
{
    public interface ITypeAdapter
    {
        TTarget Adapt<TTarget>(object source);
        TTarget Adapt<TTarget>(object source, TTarget target);
    }

    public static class TypeAdapterFactory
    {
        public static ITypeAdapter CreateTypeAdapter()
        {
            return new MapsterTypeAdapter();
        }

        private class MapsterTypeAdapter : ITypeAdapter
        {
            public TTarget Adapt<TTarget>(object source)
            {
                return source == null ? default(TTarget) : (TTarget)source.Adapt(source.GetType(), typeof(TTarget));
            }

            public TTarget Adapt<TTarget>(object source, TTarget target)
            {
                return source == null ? target : (TTarget)source.Adapt(target, source.GetType(), typeof(TTarget));
            }
        }
    }
}
