/*
 * Registers the resolver and updater as single shared instances, adds every ILinkMapper type the
 * type loader finds to the mapper collection, and appends the component that listens for
 * approvals.
 */
using Umbraco.Core;
using Umbraco.Core.Composing;

using Welvemex.TranslationManager.LinkUpdater.LinkMappers;

namespace Welvemex.TranslationManager.LinkUpdater
{
    public class LinkUpdaterComposer : IUserComposer
    {

        public void Compose(Composition composition)
        {
            composition.RegisterUnique<LinkResolver>();
            composition.RegisterUnique<LinkUpdater>();

            composition.WithCollectionBuilder<LinkMapperCollectionBuilder>()
                .Add(() => composition.TypeLoader.GetTypes<ILinkMapper>());

            composition.Components().Append<LinkUpdaterComponent>();
        }
    }
}
