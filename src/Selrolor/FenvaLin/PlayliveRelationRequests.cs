/*
 * Wraps the Playlive relation endpoints (read, create, add, update, remove properties, delete) in
 * fire-and-forget static calls. Each public method builds its payload, starts a private coroutine
 * through Coroutiner and returns at once; the coroutine prepares the request, sends it and reports
 * through the callbacks. Errors take three routes. An exception while preparing goes to
 * errorCallback and then to the manager's error handler. A failed send goes to the manager's
 * handler together with errorCallback. A successful send with a missing result invokes
 * errorCallback with a new exception. Both callbacks may be null.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.Playlive.Services.Registry;
using Selrolor.CrossPromo.CrossPromoInternal;

namespace Selrolor.FenvaLin
{
    public static class PlayliveRelationRequests
    {
        public static void GetRelationElements(string relationId, Action<List<Relation>> callback,
            Action<Exception> errorCallback = null, Criteria criteria = null)
        {
            // The result is only available through callback; nothing is returned that a caller
            // could wait on.
            Coroutiner.StartCoroutine(GetRelationElementsInternal(relationId, callback, errorCallback, criteria));
        }

        private static IEnumerator GetRelationElementsInternal(string relationId, Action<List<Relation>> callback,
            Action<Exception> errorCallback, Criteria criteria)
        {
            // A null criteria selects the overload without one instead of passing null through.
            IRequest<IList<Relation>> request = criteria != null
                ? RelationRequestFactory.PrepareGetRelationRequest(relationId, criteria)
                : RelationRequestFactory.PrepareGetRelationRequest(relationId);

            yield return request.Send();

            if (request.IsSuccessful)
            {
                // ToList copies the result into a new List, so the caller gets a list it can
                // change without touching the request's result.
                if (request.Result != null)
                    callback?.Invoke(request.Result.ToList());
                else
                    errorCallback?.Invoke(new Exception("Relation result is null"));
            }
            else
                Singleton<PlayliveManager>.Instance.HandleErrors(request.Error, errorCallback);
        }

        public static void CreateRelation(string profileId, string elementId, string relationType,
            Action<Relation> callback, Action<Exception> errorCallback = null,
            Dictionary<string, object> properties = null)
        {
            // The owner property is added only when no properties are given. With properties null
            // and profileId "p1", the payload carries owner_profile_id = "p1". A caller-supplied
            // dictionary is sent unchanged, and profileId is then ignored.
            if (properties == null)
            {
                properties = new Dictionary<string, object>();
                properties.Add("owner_profile_id", profileId);
            }

            var relationElement = new RelationCreation
            {
                ElementId = elementId,
                RelationType = relationType,
                Properties = properties
            };

            Coroutiner.StartCoroutine(CreateRelationElementInternal(relationElement, callback, errorCallback));
        }

        public static void AddRelationElement(string relationId, string profileId, string elementId,
            string relationType, Action<Relation> callback, Action<Exception> errorCallback = null, Dictionary<string, object>
                properties = null)
        {
            if (properties == null)
            {
                properties = new Dictionary<string, object>();
                properties.Add("owner_profile_id", profileId);
            }

            // Differs from CreateRelation only in setting RelationId; both go through the same
            // creation coroutine.
            var relationElement = new RelationCreation
            {
                RelationId = relationId,
                ElementId = elementId,
                RelationType = relationType,
                Properties = properties
            };

            Coroutiner.StartCoroutine(CreateRelationElementInternal(relationElement, callback, errorCallback));
        }

        private static IEnumerator CreateRelationElementInternal(RelationCreation relationElement, Action<Relation> callback,
            Action<Exception> errorCallback)
        {
            IRequest<Relation> request = null;

            // Exceptions from preparing are caught so the coroutine can report them; request then
            // stays null and nothing is sent.
            try
            {
                request = RelationRequestFactory.PrepareCreateRelationRequest(relationElement);
            }
            catch (Exception e)
            {
                errorCallback?.Invoke(e);
                Singleton<PlayliveManager>.Instance.HandleErrors(e);
            }

            if (request != null)
            {
                yield return request.Send();

                if (request.IsSuccessful)
                {
                    if (request.Result != null)
                        callback?.Invoke(request.Result);
                    else
                        errorCallback?.Invoke(new Exception("Relation creation result is null"));
                }
                else
                    Singleton<PlayliveManager>.Instance.HandleErrors(request.Error, errorCallback);
            }
        }

        public static void UpdateRelationElement(string relationId, string elementId, Dictionary<string, object> properties,
            Action<bool> callback, Action<Exception> errorCallback = null)
        {
            // Only Properties is filled; the relation and element ids travel as separate arguments
            // to the request factory.
            var relationUpdate = new RelationUpdate {Properties = properties};

            Coroutiner.StartCoroutine(UpdateRelationElementInternal(relationId, elementId, relationUpdate, callback,
                errorCallback));
        }

        private static IEnumerator UpdateRelationElementInternal(string relationId, string elementId,
            RelationUpdate relationUpdate, Action<bool> callback, Action<Exception> errorCallback)
        {
            IRequest<bool?> request = null;

            try
            {
                request = RelationRequestFactory.PrepareUpdateRelationElementRequest(relationId, elementId, relationUpdate);
            }
            catch (Exception e)
            {
                errorCallback?.Invoke(e);
                Singleton<PlayliveManager>.Instance.HandleErrors(e);
            }

            if (request != null)
            {
                yield return request.Send();

                if (request.IsSuccessful)
                {
                    // The result is a nullable bool. A missing value counts as an error, while a
                    // false value is still passed to callback.
                    if (request.Result.HasValue)
                        callback?.Invoke(request.Result.Value);
                    else
                        errorCallback?.Invoke(new Exception("Relation update result is null"));
                }
                else
                    Singleton<PlayliveManager>.Instance.HandleErrors(request.Error, errorCallback);
            }
        }

        public static void RemoveRelationElementProperties(string relationId, string elementId,
            string[] propertiesLabelsToRemove, Action<bool> callback, Action<Exception> errorCallback = null)
        {
            // The update body stays empty; the removal is carried by the labels passed to the
            // factory alongside it.
            var relationUpdate = new RelationUpdate();

            Coroutiner.StartCoroutine(RemoveRelationElementPropertiesInternal(relationId, elementId, relationUpdate,
                propertiesLabelsToRemove, callback, errorCallback));
        }

        private static IEnumerator RemoveRelationElementPropertiesInternal(string relationId, string elementId,
            RelationUpdate relationUpdate, string[] propertiesLabelsToRemove, Action<bool> callback, Action<Exception> errorCallback)
        {
            IRequest<bool?> request = null;

            try
            {
                request = RelationRequestFactory.PrepareUpdateRelationElementRequest(relationId, elementId, relationUpdate,
                    propertiesLabelsToRemove);
            }
            catch (Exception e)
            {
                errorCallback?.Invoke(e);
                Singleton<PlayliveManager>.Instance.HandleErrors(e);
            }

            if (request != null)
            {
                yield return request.Send();

                if (request.IsSuccessful)
                {
                    if (request.Result.HasValue)
                        callback?.Invoke(request.Result.Value);
                    else
                        errorCallback?.Invoke(new Exception("Relation update result is null"));
                }
                else
                    Singleton<PlayliveManager>.Instance.HandleErrors(request.Error, errorCallback);
            }
        }

        public static void DeleteRelationElement(string relationId, string elementId, Action<bool> callback,
            Action<Exception> errorCallback = null)
        {
            // The deletion outcome arrives as a bool in callback, with the same null-result and
            // error handling as the update calls.
            Coroutiner.StartCoroutine(DeleteRelationElementInternal(relationId, elementId, callback, errorCallback));
        }

        private static IEnumerator DeleteRelationElementInternal(string relationId, string elementId, Action<bool> callback,
            Action<Exception> errorCallback)
        {
            IRequest<bool?> request = null;

            try
            {
                request = RelationRequestFactory.PrepareDeleteRelationElementRequest(relationId, elementId);
            }
            catch (Exception e)
            {
                errorCallback?.Invoke(e);
                Singleton<PlayliveManager>.Instance.HandleErrors(e);
            }

            if (request != null)
            {
                yield return request.Send();

                if (request.IsSuccessful)
                {
                    if (request.Result.HasValue)
                        callback?.Invoke(request.Result.Value);
                    else
                        errorCallback?.Invoke(new Exception("Relation removal result is null"));
                }
                else
                    Singleton<PlayliveManager>.Instance.HandleErrors(request.Error, errorCallback);
            }
        }
    }
}
