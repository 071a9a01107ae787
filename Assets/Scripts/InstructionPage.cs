/// <summary>
/// The wear-instruction pages, in the order of instructionPage_GO.
/// </summary>
public enum InstructionPage
{
    Shank,
    Pelvic,
}
