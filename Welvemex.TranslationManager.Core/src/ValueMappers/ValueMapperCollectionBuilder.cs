/*
 * Registers value mappers lazily and builds them into a ValueMapperCollection. This returns the
 * builder itself for fluent chaining.
 */
using Umbraco.Core.Composing;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public class ValueMapperCollectionBuilder
        : LazyCollectionBuilderBase<ValueMapperCollectionBuilder, ValueMapperCollection, IValueMapper>
    {
        protected override ValueMapperCollectionBuilder This => this;
    }
}
