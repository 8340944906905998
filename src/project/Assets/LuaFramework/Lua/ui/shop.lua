local log = require "core.log"

local M = {}

function M.SetActive(active)
    M.active = active
    log.debug("shop active: " .. tostring(active))
end

return M
