/*
 * Validates a message templates view model, returning its findings as strings.
 */
namespace ViewModels.Switchboard
{
    using System.Collections.Generic;

    public interface IMessageTemplateValidator
    {
        List<string> Validate(MessageTemplatesViewModel viewModel);
    }
}
