/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace MathildaCrossHatchGUI.Controllers
{
    class TestController
    {
        
    }
}
