using System;
using System.IO;
using System.Threading.Tasks;
using PriraTor.Server.Api.Contracts.Models;
using PriraTor.Server.Api.Contracts.Responses;
using PriraTor.Server.DocumentQueues.Services;
using PriraTor.Server.DocumentQueues.Services.Exceptions;
using PriraTor.Server.Web.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace PriraTor.Server.Web.Controllers
{
    /// <summary>
    /// Controller for all actions related to document queues
    /// </summary>
    public class QueuesController : ControllerBase
    {
        private readonly QueueService _queueService;

        private readonly QueueItemService _queueItemService;

        private readonly ILog _logger = LogProvider.GetCurrentClassLogger();

        public QueuesController(QueueService queue_service, QueueItemService queue_item_service)
        {
            // Both services are required, so a missing registration fails when the controller is
            // built.
            _queueService = queue_service ?? throw new ArgumentNullException(nameof(queue_service));
            _queueItemService = queue_item_service ?? throw new ArgumentNullException(nameof(queue_item_service));
        }

        /// <summary>
        /// Add a new queue to the system
        /// </summary>
        /// <param name="data"></param>
        /// <response code="200"></response>
        /// <response code="409"></response>
        [ProducesResponseType(200, Type = typeof(DocumentQueue))]
        [ProducesResponseType(409)]
        [HttpPost("api/queues", Name = "AddQueue")]
        public async Task<IActionResult> AddQueue([FromBody] DocumentQueue data)
        {
            // Every exception from AddAsync becomes a 500 carrying the exception message, whatever
            // its type.
            try
            {
                var result = await _queueService.AddAsync(data);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Add a new item to the queue
        /// </summary>
        /// <param name="queue_id"></param>
        /// <param name="item"></param>
        /// <param name="files"></param>
        /// <response code="200"></response>
        /// <response code="400"></response>
        /// <response code="404"></response>
        [ProducesResponseType(200, Type = typeof(DocumentQueueItem))]
        [ProducesResponseType(400, Type = typeof(ApiError))]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [DisableRequestSizeLimit]
        [HttpPost("api/queues/{queue_id}/items", Name = "AddItemToQueue")]
        public async Task<IActionResult> AddItemToQueue(Guid queue_id, [FromForm(Name = "item")] DocumentQueueItem item, [FromForm(Name = "file")] System.Collections.Generic.IEnumerable<Microsoft.AspNetCore.Http.IFormFile> files)
        {
            // The bound item is always replaced here by one read from the form. A text field named
            // "item" is checked first, so it wins if a file part of that name is also sent.
            try
            {
                // it's big annoying
                // the first way for binding the object for a multipart request is that it is sent as a form part
                //   this way is used by the web interface
                // the second way is that the object is upload in the body as octet-stream (legacy java scanner)
                if(Request.Form.ContainsKey("item"))
                {
                    // first case object has been sent as part of the json request
                    // I am not sure why Binding didn't worked
                    using (StringReader sr = new StringReader(Request.Form["item"]))
                    {
                        // Malformed JSON throws, and the final catch turns that into a 500, not a
                        // 400. A JSON null leaves item null before it reaches AddAsync.
                        item = deserialize_json(sr);
                    }
                }
                else
                {
                    // second case
                    var file = Request.Form.Files.GetFile("item");
                    // Neither a field nor a file part named "item" was sent. This is the only path
                    // that returns 400.
                    if(file == null)
                    {
                        return BadRequest(new ApiError("Missing form data 'item'"));
                    }

                    // the object can be found in the request as file
                    // we are first trying to bind with the item parametre so we need to deserialize the document
                    using(Stream stream = file.OpenReadStream())
                    {
                        // Disposing the StreamReader also closes the file stream, so the outer
                        // using only repeats that dispose.
                        using(StreamReader sr = new StreamReader(stream))
                        {
                            item = deserialize_json(sr);
                        }
                    }
                }

                // Files come from parts named "file". A ResourceNotFoundException from the service
                // becomes a 404 and anything else a 500.
                var result = await _queueItemService.AddAsync(queue_id, item, files);
                return Ok(result);
            }
            catch (ResourceNotFoundException ex)
            {
                return NotFound(new ApiError(ex.Message));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Get the specified queue
        /// </summary>
        /// <param name="queue_id"></param>
        /// <response code="200"></response>
        /// <response code="404"></response>
        [ProducesResponseType(200, Type = typeof(DocumentQueue))]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [HttpGet("api/queues/{queue_id}", Name = "GetQueueById")]
        public async Task<IActionResult> GetQueueById(Guid queue_id)
        {
            // Only not-found is mapped here; any other exception leaves the action unhandled.
            try
            {
                var result = await _queueService.GetByIdAsync(queue_id);
                return Ok(result);
            }
            catch (ResourceNotFoundException ex)
            {
                return NotFound(new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Get information about the item
        /// </summary>
        /// <param name="queue_id"></param>
        /// <param name="item_id"></param>
        /// <response code="200"></response>
        /// <response code="404"></response>
        [ProducesResponseType(200, Type = typeof(DocumentQueueItem))]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [HttpGet("api/queues/{queue_id}/items/{item_id}", Name = "GetItemInQueue")]
        public async Task<IActionResult> GetItemInQueue(Guid queue_id, Guid item_id)
        {
            try
            {
                var result = await _queueItemService.GetByIdAsync(item_id);
                return Ok(result);
            }
            catch (ResourceNotFoundException ex)
            {
                return NotFound(new ApiError(ex.Message));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Download the file in the item
        /// </summary>
        /// <param name="queue_id"></param>
        /// <param name="item_id"></param>
        /// <param name="file_id"></param>
        /// <response code="200"></response>
        /// <response code="404"></response>
        [ProducesResponseType(200, Type = typeof(FileResult))]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [HttpGet("api/queues/{queue_id}/items/{item_id}/files/{file_id}", Name = "GetItemFileContent")]
        public async Task<IActionResult> GetItemFileContent(Guid queue_id, Guid item_id, Guid file_id)
        {
            try
            {
                // The metadata is fetched first, so a missing item or file gives a 404 before any
                // content stream is opened.
                var info = await _queueItemService.GetFileAsync(item_id, file_id);
                var stream = await _queueItemService.GetFileContentAsync(item_id, file_id);
                // The content type is always octet-stream, whatever the file holds, and the stored
                // name becomes the download file name. The file result disposes the stream after
                // writing it.
                return File(stream, "application/octet-stream", info.Name);
            }
            catch (ResourceNotFoundException ex)
            {
                return NotFound(new ApiError(ex.Message));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Claims one item chosen by its id and returns the item together with its claim.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(DocumentQueueItemAndClaim))]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [HttpPost("api/queues/{queue_id}/items/{item_id}/claim", Name = "ClaimItemById")]
        public async Task<IActionResult> ClaimItemById(Guid queue_id, Guid item_id)
        {
            try
            {
                var itemClaim = await _queueItemService.ClaimItemByIdAsync(item_id);
                return Ok(itemClaim);
            }
            catch (ResourceNotFoundException ex)
            {
                return NotFound(new ApiError(ex.Message));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Claim next item against queue ID deleting item and adding to claim table
        /// </summary>
        /// <param name="queue_id"></param>
        /// <response code="200"></response>
        /// <response code="204"></response>
        [ProducesResponseType(200, Type = typeof(DocumentQueueItemAndClaim))]
        [ProducesResponseType(204)]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [HttpPost("api/queues/{queue_id}/claims", Name = "ClaimNextItemInQueue")]
        public async Task<IActionResult> ClaimNextItemInQueue(Guid queue_id)
        {
            try
            {
                // A null result means nothing was left to claim and maps to 204. A 404 comes only
                // from ResourceNotFoundException.
                var itemClaim = await _queueItemService.ClaimNextItemAsync(queue_id);
                if (itemClaim != null)
                {
                    return Ok(itemClaim);
                }
                else
                {
                    return NoContent();
                }
            }
            catch (ResourceNotFoundException ex)
            {
                return NotFound(new ApiError(ex.Message));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Release claim on the item
        /// </summary>
        /// <param name="queue_id"></param>
        /// <param name="claim_id"></param>
        /// <response code="204"></response>
        /// <response code="404"></response>
        [ProducesResponseType(204)]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [HttpDelete("api/queues/{queue_id}/claims/{claim_id}", Name = "ReleaseClaim")]
        public async Task<IActionResult> ReleaseClaim(Guid queue_id, Guid claim_id)
        {
            try
            {
                // The claim is released by claim_id alone.
                await _queueItemService.ReleaseClaimAsync(claim_id);
                return NoContent();
            }
            catch (ResourceNotFoundException ex)
            {
                return NotFound(new ApiError(ex.Message));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Get a list of all the queues
        /// </summary>
        /// <response code="200"></response>
        [ProducesResponseType(200, Type = typeof(ApiCollectionResponse<DocumentQueue>))]
        [HttpGet("api/queues", Name = "ListQueues")]
        public async Task<IActionResult> ListQueues()
        {
            // No try here, so any exception from the service leaves the action unhandled.
            var queues = await _queueService.ListAsync();
            return Ok(queues);
        }

        /// <summary>
        /// Get a list of items in the queue
        /// </summary>
        /// <param name="queue_id"></param>
        /// <response code="200"></response>
        /// <response code="404"></response>
        [ProducesResponseType(200, Type = typeof(ApiCollectionResponse<DocumentQueueItem>))]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [HttpGet("api/queues/{queue_id}/items", Name = "ListItemsInQueue")]
        public async Task<IActionResult> ListItemsInQueue(Guid queue_id)
        {
            try
            {
                // A ResourceNotFoundException from listing becomes a 404 rather than an empty
                // collection.
                var items = await _queueItemService.ListAsync(queue_id);
                return Ok(items);
            }
            catch (ResourceNotFoundException ex)
            {
                return NotFound(new ApiError(ex.Message));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Update the queue
        /// </summary>
        /// <param name="queue_id"></param>
        /// <param name="data"></param>
        /// <response code="200"></response>
        /// <response code="404"></response>
        [ProducesResponseType(200, Type = typeof(DocumentQueue))]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [HttpPost("api/queues/{queue_id}", Name = "UpdateQueue")]
        public async Task<IActionResult> UpdateQueue(Guid queue_id, [FromBody] DocumentQueue data)
        {
            try
            {
                // The queue_id from the route is passed with the body, and the service's result is
                // returned.
                var result = await _queueService.UpdateAsync(queue_id, data);
                return Ok(result);
            }
            catch (ResourceNotFoundException ex)
            {
                return NotFound(new ApiError(ex.Message));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Delete the queue
        /// </summary>
        /// <param name="queue_id"></param>
        /// <response code="204"></response>
        /// <response code="404"></response>
        [ProducesResponseType(204)]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [HttpDelete("api/queues/{queue_id}", Name = "DeleteQueue")]
        public async Task<IActionResult> DeleteQueue(Guid queue_id)
        {
            try
            {
                // Returns 204 on success; a not-found from the service becomes a 404.
                await _queueService.DeleteAsync(queue_id);
                return NoContent();
            }
            catch (ResourceNotFoundException ex)
            {
                return NotFound(new ApiError(ex.Message));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Delete the item from the queue
        /// </summary>
        /// <param name="queue_id"></param>
        /// <param name="item_id"></param>
        /// <response code="204"></response>
        /// <response code="404"></response>
        [ProducesResponseType(204)]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [HttpDelete("api/queues/{queue_id}/items/{item_id}", Name = "DeleteItemInQueue")]
        public async Task<IActionResult> DeleteItemInQueue(Guid queue_id, Guid item_id, [FromQuery] Guid claim_id)
        {
            try
            {
                // If the query omits claim_id, binding yields default(Guid), which is passed to
                // DeleteAsync like any other value.
                await _queueItemService.DeleteAsync(item_id, claim_id);
                return NoContent();
            }
            catch (ResourceNotFoundException ex)
            {
                return NotFound(new ApiError(ex.Message));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiError(ex.Message));
            }
        }

        /// <summary>
        /// Uses Newtonsoft's default serializer settings, not the MVC input formatter's. Empty
        /// input or a JSON null returns null, and disposing the JsonTextReader also closes the
        /// given TextReader.
        /// </summary>
        internal static DocumentQueueItem deserialize_json(TextReader stream_reader)
        {
            using (var reader = new JsonTextReader(stream_reader))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<DocumentQueueItem>(reader);
            }
        }
    }
}
