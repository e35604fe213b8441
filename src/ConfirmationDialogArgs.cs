/// <summary>
/// The texts a ConfirmationDialogUI shows, handed over with SetData.
/// </summary>
public class ConfirmationDialogArgs
{
	public ILocString ConfirmationMessage { get; private set; }
	public ILocString ConfirmButtonText { get; private set; }
	public ILocString CancelButtonText { get; private set; }

	public ConfirmationDialogArgs(ILocString confirmationMessage, ILocString confirmButtonText, ILocString cancelButtonText)
	{
		ConfirmationMessage = confirmationMessage;
		ConfirmButtonText = confirmButtonText;
		CancelButtonText = cancelButtonText;
	}
}
