/*
 * Internal trace levels with implicit values ERROR 0, INFO 1, ALL 2.
 */
namespace PELVEMEX.Logging
{
     enum TRACE_LEVEL { ERROR, INFO, ALL }
}
