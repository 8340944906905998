local log = require "core.log"

local M = {}

function M.TripleToIsland()
    M.scene = "island"
    log.debug("scene: island")
end

function M.GoSteal()
    M.scene = "steal"
    log.debug("scene: steal")
end

return M
