/*
 * Flattens model-binding errors into JSON with one entry per key that has errors, skipping keys
 * without any, for example [{"Errors":"Name","ErrorMessages":["Required"]}]; Errors holds the key,
 * not the messages.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;

namespace AIOTV2.Classes.Helper
{
    public static class ModelStateHelper
    {
        public static string GetModelStateErrors(ModelStateDictionary modelState)
        {
            var errorlist = (from item in modelState
                             where item.Value.Errors.Count > 0
                             select new
                             {
                                 Errors = item.Key,
                                 ErrorMessages = (from err in item.Value.Errors select err.ErrorMessage).ToArray()
                             }).ToList();

            return JsonConvert.SerializeObject(errorlist);
        }
    }
}
