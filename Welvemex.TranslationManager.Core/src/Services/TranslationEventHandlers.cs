/*
 * Declares five delegate types for translation events, each taking one event-args object and
 * returning nothing. Subscribers therefore get all event data through that single argument. The
 * delegates differ only in their args type: general, node content, node, partial and status.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Repositories;
using Umbraco.Core;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.Core.Services
{
    public delegate void TranslationEventHandler(TranslationEventArgs e);
    public delegate void TranslationNodeContentEventHandler(TranslationNodeContentEventArgs e);
    public delegate void TranslationNodeEventHandler(TranslationNodeEventArgs e);
    public delegate void TranslationPartialEventHandler(TranslationPartialEventArgs e);
    public delegate void TranslationStatusEventHandler(TranslationStatusEventArgs e);
}
